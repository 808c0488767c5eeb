# Converts the structures of the Maestro file mae with RDKit; the result is their PDB text.
from rdkit import Chem

result = "".join(Chem.MolToPDBBlock(mol) for mol in Chem.MaeMolSupplier(mae))
