using GraphMolWrap;

namespace Seltezo.RDKit.Core.Utils
{
    public static class AtomExtensions
    {
        // Source
        //  http://sourceforge.net/p/rdkit/mailman/message/33638010/
        //  an atom other than carbon, or one with explicit Hs and more than one connection, is drawn.
        public static bool IsExplicit(this Atom atom)
        {
            string symbol = atom.getSymbol();
            uint numExplicitHs = atom.getNumExplicitHs();
            uint degree = atom.getDegree();

            return symbol != "C" || (numExplicitHs > 0 && degree > 1);
        }
    }
}
