// Stand-in for GraphMolWrap's ROMol, RWMol, Atom, Bond and RingInfo (the RDKit C# wrapper): each call is
// run on the molecule held by the python3-rdkit helper (RDKitPython).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GraphMolWrap
{
    public class ROMol : RDKitObject
    {
        internal ROMol(JToken created) : base(created)
        {
        }

        internal static ROMol FromResult(JToken result) => RDKitPython.IsNull(result) ? null : new ROMol(result);

        internal JToken Call(string name, params object[] args) => RDKitPython.Call(this, name, args);

        public string getProp(string key) => (string)Call("GetProp", key);

        public void setProp(string key, string value) => Call("SetProp", key, value);

        public void setIntProp(string key, int value) => Call("SetIntProp", key, value);

        public void setDoubleProp(string key, double value) => Call("SetDoubleProp", key, value);

        public bool hasProp(string key) => (bool)Call("HasProp", key);

        public Str_Vect getPropList(bool includePrivate, bool includeComputed) =>
            new Str_Vect(Call("GetPropNames", includePrivate, includeComputed).Select(name => (string)name));

        public string MolToSmiles(bool isomericSmiles, bool kekuleSmiles) => (string)RDKitPython.Call(null, "MolToSmiles", this, isomericSmiles, kekuleSmiles);

        public string MolToMolBlock(bool includeStereo = true) => (string)RDKitPython.Call(null, "MolToMolBlock", this, includeStereo);

        public string ToSVG() => (string)RDKitPython.Call(null, "ToSVG", this);

        public string MolToHELM() => (string)RDKitPython.Call(null, "MolToHELM", this);

        public uint getNumAtoms() => (uint)Call("GetNumAtoms");

        public uint getNumBonds() => (uint)Call("GetNumBonds");

        public Atom getAtomWithIdx(uint idx) => new Atom(this, idx);

        public Bond getBondWithIdx(uint idx) => new Bond(this, idx);

        public RingInfo getRingInfo() => new RingInfo(this);

        public void updatePropertyCache(bool strict) => Call("UpdatePropertyCache", strict);
    }

    public class RWMol : ROMol
    {
        internal RWMol(JToken created) : base(created)
        {
        }

        public RWMol(ROMol mol) : base(RDKitPython.Call(null, "RWMol", mol))
        {
        }

        internal static new RWMol FromResult(JToken result) => RDKitPython.IsNull(result) ? null : new RWMol(result);

        public static RWMol MolFromMolBlock(string molBlock) => FromResult(RDKitPython.Call(null, "MolFromMolBlock", molBlock));

        public static RWMol MolFromSmiles(string smiles) => FromResult(RDKitPython.Call(null, "MolFromSmiles", smiles));

        public static RWMol MolFromSmiles(string smiles, int debugParse, bool sanitize) => FromResult(RDKitPython.Call(null, "MolFromSmiles", smiles, sanitize));

        public static RWMol MolFromMol2Block(string mol2Block) => FromResult(RDKitPython.Call(null, "MolFromMol2Block", mol2Block));

        public static RWMol MolFromHELM(string helm) => FromResult(RDKitPython.Call(null, "MolFromHELM", helm));

        public void setStereoGroups(StereoGroup_Vect stereoGroups) => Call("SetStereoGroups", stereoGroups);
    }

    /// <summary>
    /// An atom or bond of a held molecule, reached by its index.
    /// </summary>
    public abstract class MolPart
    {
        internal readonly ROMol Mol;
        private readonly uint _idx;
        private readonly string _getter;

        internal MolPart(ROMol mol, uint idx, string getter)
        {
            Mol = mol;
            _idx = idx;
            _getter = getter;
        }

        internal JToken Call(string name, params object[] args) =>
            RDKitPython.Run(Mol, null, RDKitPython.Step(_getter, _idx), RDKitPython.Step(name, args));
    }

    public class Atom : MolPart
    {
        internal Atom(ROMol mol, uint idx) : base(mol, idx, "GetAtomWithIdx")
        {
        }

        public string getSymbol() => (string)Call("GetSymbol");

        public uint getNumExplicitHs() => (uint)Call("GetNumExplicitHs");

        public uint getDegree() => (uint)Call("GetDegree");

        public bool getIsAromatic() => (bool)Call("GetIsAromatic");

        public void setIsAromatic(bool aromatic) => Call("SetIsAromatic", aromatic);

        public int getAtomicNum() => (int)Call("GetAtomicNum");

        public int getFormalCharge() => (int)Call("GetFormalCharge");

        public uint getTotalNumHs() => (uint)Call("GetTotalNumHs");

        public void setNumExplicitHs(uint count) => Call("SetNumExplicitHs", count);

        public void setNoImplicit(bool noImplicit) => Call("SetNoImplicit", noImplicit);
    }

    public class Bond : MolPart
    {
        /// <summary>
        /// RDKit's bond type numbers.
        /// </summary>
        public enum BondType
        {
            SINGLE = 1,
            AROMATIC = 12
        }

        internal Bond(ROMol mol, uint idx) : base(mol, idx, "GetBondWithIdx")
        {
        }

        public BondType getBondType() => (BondType)(int)Call("GetBondType");

        public void setBondType(BondType bondType) => Call("SetBondType", bondType);

        public void setIsAromatic(bool aromatic) => Call("SetIsAromatic", aromatic);

        public Atom getBeginAtom() => Mol.getAtomWithIdx((uint)Call("GetBeginAtomIdx"));

        public Atom getEndAtom() => Mol.getAtomWithIdx((uint)Call("GetEndAtomIdx"));
    }

    public class RingInfo
    {
        private readonly ROMol _mol;

        internal RingInfo(ROMol mol)
        {
            _mol = mol;
        }

        public uint numAtomRings(uint idx) =>
            (uint)RDKitPython.Run(_mol, null, RDKitPython.Step("GetRingInfo"), RDKitPython.Step("NumAtomRings", idx));
    }
}
