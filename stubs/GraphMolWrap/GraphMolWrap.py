# Stand-in for the native RDKit library behind GraphMolWrap.dll (the RDKit C# wrapper).
# GraphMolWrap.dll starts this script once with Debian's /usr/bin/python3 (python3-rdkit) and sends one
# JSON request per line: {"o": handle of the object or absent, "c": [[name, [args]] or [attribute], ...],
# "v": value to set on the last attribute, "free": [handles to drop]}. The answer is one JSON line {"r": result}
# or {"e": error}. Molecules, suppliers, writers and drawers stay here, held by handle.
# InChI, which Debian's RDKit is built without, goes through Debian's libinchi1 (the InChI library).
import base64
import ctypes
import itertools
import json
import os
import sys
from rdkit import Chem
from rdkit.Chem import rdDepictor
from rdkit.Chem.Draw import rdMolDraw2D

objects = {}
handles = itertools.count(1)
HELD = (Chem.Mol, Chem.SDMolSupplier, Chem.SDWriter, rdMolDraw2D.MolDraw2D)


class InchiAtom(ctypes.Structure):
    _fields_ = [('x', ctypes.c_double), ('y', ctypes.c_double), ('z', ctypes.c_double),
                ('neighbor', ctypes.c_short * 20), ('bond_type', ctypes.c_byte * 20),
                ('bond_stereo', ctypes.c_byte * 20), ('elname', ctypes.c_char * 6),
                ('num_bonds', ctypes.c_short), ('num_iso_H', ctypes.c_byte * 4),
                ('isotopic_mass', ctypes.c_short), ('radical', ctypes.c_byte), ('charge', ctypes.c_byte)]


class InchiStereo0D(ctypes.Structure):
    _fields_ = [('neighbor', ctypes.c_short * 4), ('central_atom', ctypes.c_short),
                ('type', ctypes.c_byte), ('parity', ctypes.c_byte)]


class InchiInput(ctypes.Structure):
    _fields_ = [('atom', ctypes.POINTER(InchiAtom)), ('stereo0D', ctypes.POINTER(InchiStereo0D)),
                ('szOptions', ctypes.c_char_p), ('num_atoms', ctypes.c_short), ('num_stereo0D', ctypes.c_short)]


class InchiOutput(ctypes.Structure):
    _fields_ = [('szInChI', ctypes.c_char_p), ('szAuxInfo', ctypes.c_char_p),
                ('szMessage', ctypes.c_char_p), ('szLog', ctypes.c_char_p)]


class InchiInputInchi(ctypes.Structure):
    _fields_ = [('szInChI', ctypes.c_char_p), ('szOptions', ctypes.c_char_p)]


class InchiOutputStruct(ctypes.Structure):
    _fields_ = [('atom', ctypes.POINTER(InchiAtom)), ('stereo0D', ctypes.POINTER(InchiStereo0D)),
                ('num_atoms', ctypes.c_short), ('num_stereo0D', ctypes.c_short),
                ('szMessage', ctypes.c_char_p), ('szLog', ctypes.c_char_p),
                ('WarningFlags', (ctypes.c_ulong * 2) * 2)]


inchi = ctypes.CDLL('libinchi.so.1')
BOND_TYPES = {1: Chem.BondType.SINGLE, 2: Chem.BondType.DOUBLE, 3: Chem.BondType.TRIPLE, 4: Chem.BondType.AROMATIC}


def mol_to_inchi(mol):
    # InChI reads stereo from coordinates and wedges, so a molecule without coordinates gets 2D ones.
    m = Chem.Mol(mol)
    Chem.Kekulize(m, clearAromaticFlags=True)
    if m.GetNumConformers() == 0:
        rdDepictor.Compute2DCoords(m)
    conf = m.GetConformer()
    Chem.WedgeMolBonds(m, conf)
    atoms = (InchiAtom * m.GetNumAtoms())()
    for a in m.GetAtoms():
        t, p = atoms[a.GetIdx()], conf.GetAtomPosition(a.GetIdx())
        t.x, t.y, t.z = p.x, p.y, p.z
        t.elname = a.GetSymbol().encode()
        t.num_iso_H[0] = a.GetTotalNumHs()
        t.isotopic_mass = a.GetIsotope()
        t.charge = a.GetFormalCharge()
        t.radical = {1: 2, 2: 3}.get(a.GetNumRadicalElectrons(), 0)
    for b in m.GetBonds():
        t = atoms[b.GetBeginAtomIdx()]
        t.neighbor[t.num_bonds] = b.GetEndAtomIdx()
        t.bond_type[t.num_bonds] = int(b.GetBondTypeAsDouble())
        t.bond_stereo[t.num_bonds] = {Chem.BondDir.BEGINWEDGE: 1, Chem.BondDir.BEGINDASH: 6}.get(b.GetBondDir(), 0)
        t.num_bonds += 1
    out = InchiOutput()
    ret = inchi.GetINCHI(ctypes.byref(InchiInput(atoms, None, b'', m.GetNumAtoms(), 0)), ctypes.byref(out))
    try:
        if ret not in (0, 1):
            # Like RDKit's MolToInchi: the error is logged and the InChI is empty.
            sys.stderr.write('InChI error: %s\n' % (out.szMessage or b'').decode())
            return ''
        return out.szInChI.decode()
    finally:
        inchi.FreeINCHI(ctypes.byref(out))


def inchi_to_mol(text):
    out = InchiOutputStruct()
    ret = inchi.GetStructFromINCHI(ctypes.byref(InchiInputInchi(text.encode(), b'')), ctypes.byref(out))
    try:
        if ret not in (0, 1) or out.num_atoms == 0:
            sys.stderr.write('InChI error: %s\n' % (out.szMessage or b'').decode())
            return None
        m = Chem.RWMol()
        for i in range(out.num_atoms):
            t = out.atom[i]
            a = Chem.Atom(t.elname.decode())
            a.SetFormalCharge(t.charge)
            a.SetNumRadicalElectrons({1: 2, 2: 1, 3: 2}.get(t.radical, 0))
            if t.isotopic_mass:
                # Masses near 10000 are shifts from the average atomic mass.
                shift = t.isotopic_mass - 10000
                a.SetIsotope(shift + round(Chem.GetPeriodicTable().GetAtomicWeight(a.GetAtomicNum()))
                             if abs(shift) <= 100 else t.isotopic_mass)
            a.SetNoImplicit(True)
            a.SetNumExplicitHs(t.num_iso_H[0] + t.num_iso_H[1])
            m.AddAtom(a)
        for i in range(out.num_atoms):
            t = out.atom[i]
            for j in range(t.num_bonds):
                if m.GetBondBetweenAtoms(i, t.neighbor[j]) is None:
                    m.AddBond(i, t.neighbor[j], BOND_TYPES[t.bond_type[j]])
            for isotope in (2, 3):
                for _ in range(t.num_iso_H[isotope]):
                    h = Chem.Atom(1)
                    h.SetIsotope(isotope)
                    m.AddBond(i, m.AddAtom(h), Chem.BondType.SINGLE)
        for k in range(out.num_stereo0D):
            s = out.stereo0D[k]
            parity = s.parity & 7
            if parity not in (1, 2):
                continue
            if s.type == 2:
                # InChI: seen from neighbor[0] the others turn clockwise for even parity; the centre
                # itself stands for an implicit H. RDKit orders by bonds with the implicit H last.
                c = s.central_atom
                given = [-1 if n == c else n for n in s.neighbor]
                order = [b.GetOtherAtomIdx(c) for b in m.GetAtomWithIdx(c).GetBonds()]
                order += [-1] * (4 - len(order))
                if sorted(given) != sorted(order):
                    continue
                perm = [given.index(n) for n in order]
                odd = sum(perm[x] > perm[y] for x in range(4) for y in range(x + 1, 4)) % 2
                clockwise = (parity == 2) != bool(odd)
                m.GetAtomWithIdx(c).SetChiralTag(
                    Chem.ChiralType.CHI_TETRAHEDRAL_CW if clockwise else Chem.ChiralType.CHI_TETRAHEDRAL_CCW)
            elif s.type == 1:
                # Odd parity: neighbor[0] and neighbor[3] on the same side of the double bond.
                b = m.GetBondBetweenAtoms(s.neighbor[1], s.neighbor[2])
                b.SetStereoAtoms(s.neighbor[0], s.neighbor[3])
                b.SetStereo(Chem.BondStereo.STEREOCIS if parity == 1 else Chem.BondStereo.STEREOTRANS)
        Chem.SanitizeMol(m)
        Chem.SetDoubleBondNeighborDirections(m)
        Chem.AssignStereochemistry(m, cleanIt=True, force=True)
        # As RDKit's InchiToMol does by default, the H atoms InChI writes out become counts again.
        return Chem.RWMol(Chem.RemoveHs(m))
    finally:
        inchi.FreeStructFromINCHI(ctypes.byref(out))


def read_as_rwmol(parse):
    return lambda *args: (lambda m: None if m is None else Chem.RWMol(m))(parse(*args))


def to_svg(mol):
    drawer = rdMolDraw2D.MolDraw2DSVG(300, 300)
    drawer.DrawMolecule(mol)
    drawer.FinishDrawing()
    return drawer.GetDrawingText()


def sd_text(mol, conf_id, kekulize, force_v3000, mol_id, prop_names):
    # RDKit's GetText has no property list: a copy carries only the listed properties, in that order.
    copy = Chem.Mol(mol)
    for name in copy.GetPropNames():
        copy.ClearProp(name)
    for name in prop_names:
        if mol.HasProp(name):
            copy.SetProp(name, mol.GetProp(name))
    return Chem.SDWriter.GetText(copy, conf_id, kekulize, force_v3000, mol_id)


FUNCTIONS = {
    'MolFromSmiles': read_as_rwmol(Chem.MolFromSmiles),
    'MolFromMolBlock': read_as_rwmol(Chem.MolFromMolBlock),
    'MolFromMol2Block': read_as_rwmol(Chem.MolFromMol2Block),
    'MolFromHELM': read_as_rwmol(Chem.MolFromHELM),
    'InchiToMol': inchi_to_mol,
    'MolToInchi': mol_to_inchi,
    'ToSVG': to_svg,
    'SDText': sd_text,
}


def unwrap(v):
    if isinstance(v, dict):
        if '$h' in v:
            return objects[v['$h']]
        if '$e' in v:
            return getattr(Chem, v['$e']).values[v['v']]
        return {int(k): tuple(x) if isinstance(x, list) else x for k, x in v.items()}
    if isinstance(v, list):
        return [unwrap(x) for x in v]
    return v


def wrap(x):
    if x is None or isinstance(x, (bool, int, float, str)):
        return x
    if isinstance(x, bytes):
        return {'$b': base64.b64encode(x).decode()}
    if isinstance(x, HELD):
        handle = next(handles)
        objects[handle] = x
        return {'$h': handle}
    return [wrap(v) for v in x]


def run(request):
    target = objects[request['o']] if 'o' in request else None
    steps = request['c']
    for i, step in enumerate(steps):
        if i == len(steps) - 1 and 'v' in request:
            setattr(target, step[0], unwrap(request['v']))
            return None
        if target is None:
            member = FUNCTIONS.get(step[0]) or getattr(Chem, step[0], None) or getattr(rdMolDraw2D, step[0])
        else:
            member = getattr(target, step[0])
        target = member(*unwrap(step[1])) if len(step) > 1 else member
    return wrap(target)


def main():
    # Answers go to a copy of stdout; anything native code prints goes to stderr instead.
    answers = os.fdopen(os.dup(1), 'w')
    os.dup2(2, 1)
    for line in sys.stdin:
        request = json.loads(line)
        try:
            answer = {'r': run(request)}
        except Exception as e:
            answer = {'e': '%s: %s' % (type(e).__name__, e)}
        # Dropped only after the call, which may still use an object the caller has let go of.
        for handle in request['free']:
            objects.pop(handle, None)
        answers.write(json.dumps(answer) + '\n')
        answers.flush()


main()
