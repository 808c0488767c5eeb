// Stand-in for GraphMolWrap's MolDraw2D drawers, their MolDrawOptions and DrawColour (the RDKit C#
// wrapper): the drawers are RDKit's, held by the python3-rdkit helper (RDKitPython).
using System;
using Newtonsoft.Json.Linq;

namespace GraphMolWrap
{
    public abstract class MolDraw2D : RDKitObject
    {
        internal MolDraw2D(JToken created) : base(created)
        {
        }

        public void finishDrawing() => RDKitPython.Call(this, "FinishDrawing");
    }

    public class MolDraw2DSVG : MolDraw2D
    {
        public MolDraw2DSVG(int width, int height) : base(RDKitPython.Call(null, "MolDraw2DSVG", width, height))
        {
        }

        /// <summary>
        /// Only the SVG drawer offers drawOptions in this stub, while the RDKit wrapper declares it
        /// on MolDraw2D for every drawer.
        /// </summary>
        public MolDrawOptions drawOptions() => new MolDrawOptions(this);

        public string getDrawingText() => (string)RDKitPython.Call(this, "GetDrawingText");
    }

    public class MolDraw2DCairo : MolDraw2D
    {
        public MolDraw2DCairo(int width, int height) : base(RDKitPython.Call(null, "MolDraw2DCairo", width, height))
        {
        }

        public void drawMolecule(ROMol mol) => RDKitPython.Call(this, "DrawMolecule", mol);

        /// <summary>
        /// The PNG file bytes.
        /// </summary>
        public UChar_Vect getImage() =>
            new UChar_Vect(Convert.FromBase64String((string)RDKitPython.Call(this, "GetDrawingText")["$b"]));
    }

    /// <summary>
    /// The options of one drawer: setting a value sets it on RDKit's drawer.
    /// </summary>
    public class MolDrawOptions : IDisposable
    {
        private readonly MolDraw2D _drawer;

        internal MolDrawOptions(MolDraw2D drawer)
        {
            _drawer = drawer;
        }

        private void Set(string name, object value) =>
            RDKitPython.Run(_drawer, value, RDKitPython.Step("drawOptions"), RDKitPython.Attribute(name));

        public double bondLineWidth
        {
            get => (double)RDKitPython.Run(_drawer, null, RDKitPython.Step("drawOptions"), RDKitPython.Attribute("bondLineWidth"));
            set => Set("bondLineWidth", value);
        }

        /// <summary>
        /// Options from here on have only a setter in this stub, unlike the wrapper's
        /// SWIG-generated properties, which can also be read.
        /// </summary>
        public bool clearBackground { set => Set("clearBackground", value); }

        public bool scaleBondWidth { set => Set("scaleBondWidth", value); }

        public bool fillHighlights { set => Set("fillHighlights", value); }

        public bool continuousHighlight { set => Set("continuousHighlight", value); }

        public bool circleAtoms { set => Set("circleAtoms", value); }

        public bool atomHighlightsAreCircles { set => Set("atomHighlightsAreCircles", value); }

        public int highlightBondWidthMultiplier { set => Set("highlightBondWidthMultiplier", value); }

        public double highlightRadius { set => Set("highlightRadius", value); }

        public double multipleBondOffset { set => Set("multipleBondOffset", value); }

        public double fixedScale { set => Set("fixedScale", value); }

        public bool addAtomIndices { set => Set("addAtomIndices", value); }

        public bool addStereoAnnotation { set => Set("addStereoAnnotation", value); }

        public bool includeAtomTags { set => Set("includeAtomTags", value); }

        /// <summary>
        /// Debian's RDKit (2022.09) has no such option: the value is accepted and not used.
        /// </summary>
        public bool bracketsAroundAtomLists { set { } }

        public void Dispose()
        {
        }
    }

    public class DrawColour
    {
        public double r;
        public double g;
        public double b;
        public double a;

        public DrawColour(double r, double g, double b, double a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
