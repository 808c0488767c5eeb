/*
 * Supplies SdfReader instances and turns an SdfReaderInputArgDto into an SdfReaderInputArg; every
 * other ReaderInputArgDto type is refused with NotSupportedException.
 */
using System;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Core.Inputs;

namespace Seltezo.MoleculeConverter.Core
{
    public class SdfReaderFactory : IReaderFactory
    {
        /// <returns>A new SdfReader</returns>
        public IMoleculesReader CreateReader()
        {
            return new SdfReader();
        }

        /// <param name="dto">SdfReaderInputArgDto</param>
        /// <returns>SdfReaderInputArg</returns>
        /// <exception cref="NotSupportedException">Given argument is not a SdfReaderInputArgDto or SdfReaderInputArg</exception>
        public IReaderInputArg CreateInputArg(ReaderInputArgDto dto)
        {
            // Only an SdfReaderInputArgDto or a subtype passes this test; a null dto reaches the
            // throw, where dto.GetType() raises NullReferenceException.
            if (dto is SdfReaderInputArgDto sdfReaderInputArgDto)
            {
                return new SdfReaderInputArg(sdfReaderInputArgDto);
            }
            throw new NotSupportedException($"Input type {dto.GetType()} not supported by {GetType()}");
        }
    }
}
