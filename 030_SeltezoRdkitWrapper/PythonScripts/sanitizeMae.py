# Checks with RDKit that every structure of the Maestro file filePath can be read; when
# outputFilePath is given, the checked file is written there. The result is "ok" or "failed".
import shutil
import sys
from rdkit import Chem

try:
    for number, mol in enumerate(Chem.MaeMolSupplier(filePath), 1):
        if mol is None:
            raise ValueError("structure %d of %s cannot be read" % (number, filePath))
    if globals().get("outputFilePath"):
        shutil.copyfile(filePath, outputFilePath)
    result = "ok"
except Exception as error:
    sys.stderr.write(str(error))
    result = "failed"
