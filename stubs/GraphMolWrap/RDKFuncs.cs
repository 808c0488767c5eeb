// Stand-in for GraphMolWrap's RDKFuncs, SDMolSupplier and SDWriter (the RDKit C# wrapper), run by the
// python3-rdkit helper (RDKitPython); InChI goes through the helper's libinchi1 route.
using Newtonsoft.Json.Linq;

namespace GraphMolWrap
{
    public class ExtraInchiReturnValues
    {
    }

    public static class RDKFuncs
    {
        public static RWMol InchiToMol(string inchi, ExtraInchiReturnValues rv) => RWMol.FromResult(RDKitPython.Call(null, "InchiToMol", inchi));

        public static string MolToInchi(ROMol mol, ExtraInchiReturnValues rv) => (string)RDKitPython.Call(null, "MolToInchi", mol);

        public static string MolToCXSmiles(ROMol mol) => (string)RDKitPython.Call(null, "MolToCXSmiles", mol);

        public static void fastFindRings(ROMol mol) => RDKitPython.Call(null, "FastFindRings", mol);

        public static void sanitizeMol(RWMol mol) => RDKitPython.Call(null, "SanitizeMol", mol);

        public static void prepareAndDrawMolecule(MolDraw2D drawer, ROMol mol, string legend, Int_Vect highlightAtoms, Int_Vect highlightBonds,
            ColourPalette highlightAtomColours, ColourPalette highlightBondColours, Int_Double_Map highlightAtomRadii) =>
            RDKitPython.Call(null, "PrepareAndDrawMolecule", drawer, mol, legend, highlightAtoms, highlightBonds,
                highlightAtomColours, highlightBondColours, highlightAtomRadii);
    }

    public class SDMolSupplier : RDKitObject
    {
        public SDMolSupplier(string fileName) : base(RDKitPython.Call(null, "SDMolSupplier", fileName))
        {
        }

        public bool atEnd() => (bool)RDKitPython.Call(this, "atEnd");

        /// <summary>
        /// The next record, or null when RDKit cannot read it.
        /// </summary>
        public ROMol next() => ROMol.FromResult(RDKitPython.Call(this, "__next__"));
    }

    public class SDWriter : RDKitObject
    {
        public SDWriter(string fileName) : base(RDKitPython.Call(null, "SDWriter", fileName))
        {
        }

        public void setForceV3000(bool forceV3000) => RDKitPython.Call(this, "SetForceV3000", forceV3000);

        // The cast keeps the list one argument: as string[] it would stand for the params array.
        public void setProps(Str_Vect propNames) => RDKitPython.Call(this, "SetProps", (object)propNames);

        public void write(ROMol mol) => RDKitPython.Call(this, "write", mol);

        public static string getText(ROMol mol, int confId, bool kekulize, bool forceV3000, int molid, Str_Vect propNames) =>
            (string)RDKitPython.Call(null, "SDText", mol, confId, kekulize, forceV3000, molid, propNames);

        /// <summary>
        /// Closes the file, so it is complete once the writer is disposed.
        /// </summary>
        public override void Dispose()
        {
            RDKitPython.Call(this, "close");
            base.Dispose();
        }
    }
}
