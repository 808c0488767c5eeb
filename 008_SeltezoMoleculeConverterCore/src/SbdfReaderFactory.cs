/*
 * Supplies SbdfReader instances and wraps an SbdfReaderInputArgDto into an SbdfReaderInputArg;
 * every other ReaderInputArgDto type is refused with NotSupportedException.
 */
using System;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Core.Inputs;

namespace Seltezo.MoleculeConverter.Core
{
    public class SbdfReaderFactory : IReaderFactory
    {
        /// <returns>A new SbdfReader</returns>
        public IMoleculesReader CreateReader()
        {
            return new SbdfReader();
        }

        /// <param name="dto">SbdfReaderInputArgDto</param>
        /// <returns>SbdfReaderInputArg</returns>
        /// <exception cref="NotSupportedException">Given argument is not a SbdfReaderInputArgDto or SbdfReaderInputArg</exception>
        public IReaderInputArg CreateInputArg(ReaderInputArgDto dto)
        {
            // Only an SbdfReaderInputArgDto or a subtype passes; a null dto fails here, and
            // dto.GetType() below then throws NullReferenceException.
            if (dto is SbdfReaderInputArgDto sdfReaderInputArgDto)
            {
                return new SbdfReaderInputArg(sdfReaderInputArgDto);
            }
            throw new NotSupportedException($"Input type {dto.GetType()} not supported by {GetType()}");
        }
    }
}
