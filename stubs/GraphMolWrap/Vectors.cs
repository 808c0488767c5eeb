// Stand-in for GraphMolWrap's vector and map types (the RDKit C# wrapper's std::vector / std::map
// wrappers): plain .NET collections whose contents are sent to the python3-rdkit helper.
using System;
using System.Collections.Generic;

namespace GraphMolWrap
{
    public class Str_Vect : List<string>, IDisposable
    {
        public Str_Vect(IEnumerable<string> items) : base(items)
        {
        }

        public static implicit operator string[](Str_Vect vect) => vect.ToArray();

        public void Dispose()
        {
        }
    }

    public class Int_Vect : List<int>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class UChar_Vect : List<byte>, IDisposable
    {
        internal UChar_Vect(IEnumerable<byte> items) : base(items)
        {
        }

        public void Dispose()
        {
        }
    }

    public class StereoGroup_Vect : List<object>
    {
    }

    public class Int_Double_Map : Dictionary<int, double>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ColourPalette : Dictionary<int, DrawColour>, IDisposable
    {
        public void Add(KeyValuePair<int, DrawColour> item) => Add(item.Key, item.Value);

        public void Dispose()
        {
        }
    }
}
