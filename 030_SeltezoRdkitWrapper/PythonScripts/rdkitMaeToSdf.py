# Converts the structures of the Maestro file mae with RDKit; the result is their SDF text.
from io import StringIO
from rdkit import Chem

sdf = StringIO()
writer = Chem.SDWriter(sdf)
for mol in Chem.MaeMolSupplier(mae):
    writer.write(mol)
writer.close()
result = sdf.getvalue()
