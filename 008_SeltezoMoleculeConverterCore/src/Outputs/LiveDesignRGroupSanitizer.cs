/*
 * Repairs SMILES that RDKit rejects under its default sanitization by editing an unsanitized
 * parse, and returns the input unchanged when no repair works or any step throws. Atoms flagged
 * aromatic but in no ring lose the flag, and aromatic bonds touching a non-aromatic atom become
 * single bonds. The cleaned molecule is then tried as is. Next come copies with the hydrogens
 * removed from one aromatic nitrogen, and last, copies with one hydrogen added to a neutral
 * aromatic nitrogen. The first candidate that sanitizes, writes to CXSMILES and parses back under
 * default sanitization is returned.
 */
using System;
using GraphMolWrap;
using log4net;

namespace Seltezo.MoleculeConverter.Core.Outputs
{

    public static class LiveDesignRGroupSanitizer
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignRGroupSanitizer));

        public static string Sanitize(string rawSmiles)
        {
            if (string.IsNullOrWhiteSpace(rawSmiles)) return rawSmiles;
            // Input that already parses under default sanitization is returned untouched, so only
            // failing SMILES are ever rewritten.
            if (RdKitCanFullyParse(rawSmiles)) return rawSmiles; 

            try
            {
                // The third argument turns sanitization off, so a molecule that failed above can
                // still be loaded and edited here.
                using (var mol = RWMol.MolFromSmiles(rawSmiles, 0, false))
                {
                    if (mol == null) return rawSmiles;

                    // Non-strict property update, so bad valences are tolerated instead of
                    // throwing, while the hydrogen counts read below are still filled in.
                    mol.updatePropertyCache(false);
                    // An unsanitized molecule has no ring information yet, and numAtomRings needs
                    // it.
                    RDKFuncs.fastFindRings(mol);
                    var ringInfo = mol.getRingInfo();

                    for (uint i = 0; i < mol.getNumAtoms(); ++i)
                    {
                        var a = mol.getAtomWithIdx(i);
                        // Aromaticity only makes sense inside a ring, so a lowercase atom in an
                        // acyclic chain has its aromatic flag cleared.
                        if (a.getIsAromatic() && ringInfo.numAtomRings(i) == 0)
                            a.setIsAromatic(false);
                    }
                    for (uint i = 0; i < mol.getNumBonds(); ++i)
                    {
                        var b = mol.getBondWithIdx(i);
                        // This runs after the atom pass, so bonds attached to atoms that were just
                        // de-aromatized are demoted to plain single bonds.
                        if (b.getBondType() == Bond.BondType.AROMATIC
                            && (!b.getBeginAtom().getIsAromatic() || !b.getEndAtom().getIsAromatic()))
                        {
                            b.setBondType(Bond.BondType.SINGLE);
                            b.setIsAromatic(false);
                        }
                    }

                    using (var livingSanitized = TrySanitizedCopy(mol))
                    {
                        var renderable = livingSanitized != null ? ToRenderableCXSmiles(livingSanitized) : null;
                        if (renderable != null) return renderable;
                    }

                    // Over-substituted nitrogens (degree 3 or more, carrying a hydrogen) are tried
                    // first, and only if none of those works is every hydrogen-bearing aromatic
                    // nitrogen tried.
                    var repaired = RemoveSpuriousAromaticHydrogen(mol, onlyOverSubstituted: true)
                                   ?? RemoveSpuriousAromaticHydrogen(mol, onlyOverSubstituted: false);
                    if (repaired != null) return repaired;

                    // This is the last resort: each neutral aromatic nitrogen with no hydrogen
                    // gets one explicit hydrogen on its own copy, and the first copy that renders
                    // wins.
                    for (uint i = 0; i < mol.getNumAtoms(); ++i)
                    {
                        var atom = mol.getAtomWithIdx(i);
                        if (atom.getAtomicNum() == 7 && atom.getIsAromatic() &&
                            atom.getFormalCharge() == 0 && atom.getTotalNumHs() == 0)
                        {
                            using (var capped = new RWMol(mol))
                            {
                                var capAtom = capped.getAtomWithIdx(i);
                                // NoImplicit stops RDKit from recomputing the hydrogen count, so
                                // exactly the one explicit hydrogen is kept.
                                capAtom.setNumExplicitHs(1);
                                capAtom.setNoImplicit(true);
                                using (var cappedSanitized = TrySanitizedCopy(capped))
                                {
                                    var renderable = cappedSanitized != null ? ToRenderableCXSmiles(cappedSanitized) : null;
                                    if (renderable != null) return renderable;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure falls through to returning the raw input, so callers always get a
                // string back.
                Logger.Warn("Could not sanitize R-group SMILES \"" + rawSmiles + "\"; leaving it unchanged.", ex);
            }

            return rawSmiles;
        }

        /// <summary>
        /// Works on one nitrogen at a time, each on a fresh copy, so mol itself is never changed,
        /// and returns the first rendering that round-trips, or null.
        /// </summary>
        private static string RemoveSpuriousAromaticHydrogen(RWMol mol, bool onlyOverSubstituted)
        {
            for (uint i = 0; i < mol.getNumAtoms(); ++i)
            {
                var atom = mol.getAtomWithIdx(i);
                if (atom.getAtomicNum() != 7 || !atom.getIsAromatic() || atom.getTotalNumHs() == 0) continue;
                if (onlyOverSubstituted && atom.getDegree() < 3) continue;

                using (var repaired = new RWMol(mol))
                {
                    var target = repaired.getAtomWithIdx(i);
                    target.setNumExplicitHs(0);
                    target.setNoImplicit(true);
                    using (var repairedSanitized = TrySanitizedCopy(repaired))
                    {
                        var renderable = repairedSanitized != null ? ToRenderableCXSmiles(repairedSanitized) : null;
                        if (renderable != null) return renderable;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when writing throws, when the output is empty, or when the output would not
        /// parse back under default sanitization.
        /// </summary>
        private static string ToRenderableCXSmiles(RWMol mol)
        {
            string cx;
            try
            {
                cx = RDKFuncs.MolToCXSmiles(mol);
            }
            catch
            {
                return null;
            }
            if (string.IsNullOrEmpty(cx) || !RdKitCanFullyParse(cx)) return null;
            return cx;
        }

        /// <summary>
        /// The default MolFromSmiles overload sanitizes, so a null result or an exception both
        /// count as not parseable.
        /// </summary>
        private static bool RdKitCanFullyParse(string smiles)
        {
            try
            {
                using (var parsed = RWMol.MolFromSmiles(smiles))
                    return parsed != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The caller owns and must dispose a non-null result. On failure the copy is disposed here
        /// and null is returned, so the input molecule is never altered.
        /// </summary>
        private static RWMol TrySanitizedCopy(RWMol mol)
        {
            var copy = new RWMol(mol);
            try
            {
                RDKFuncs.sanitizeMol(copy);
                return copy;
            }
            catch
            {
                copy.Dispose();
                return null;
            }
        }
    }
}
