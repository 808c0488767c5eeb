/*
 * Creates LiveDesignReader instances and turns a LiveDesignReaderInputArgDto into the
 * LiveDesignReaderInputArg that reader takes; any other DTO type is rejected with a
 * NotSupportedException naming both types.
 */
using System;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.Core
{
    public class LiveDesignReaderFactory : IReaderFactory
    {
        /// <returns>A new LiveDesignReader</returns>
        public IMoleculesReader CreateReader()
        {
            return new LiveDesignReader();
        }

        /// <param name="dto">LiveDesignReaderInputArgDto</param>
        /// <returns>LiveDesignReaderInputArg</returns>
        /// <exception cref="NotSupportedException">Given argument is not a LiveDesignReaderInputArgDto</exception>
        public IReaderInputArg CreateInputArg(ReaderInputArgDto dto)
        {
            if (dto is LiveDesignReaderInputArgDto liveDesignReaderInputArgDto)
            {
                return new LiveDesignReaderInputArg(liveDesignReaderInputArgDto);
            }
            // A null dto also fails the type test, and dto.GetType() then throws
            // NullReferenceException while the message is built.
            throw new NotSupportedException($"Input type {dto.GetType()} not supported by {GetType()}");
        }
    }
}
