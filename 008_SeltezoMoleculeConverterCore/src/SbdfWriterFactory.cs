/*
 * Supplies SbdfWriter instances and wraps an SbdfWriterOutputArgDto into an SbdfWriterOutputArg;
 * any other DTO type gets NotSupportedException.
 */
using System;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.Core
{
    public class SbdfWriterFactory : IWriterFactory
    {
        public IMoleculesWriter CreateWriter()
        {
            return new SbdfWriter();
        }
        
        public WriterOutputArg CreateOutputArg(WriterOutputArgDto outputArgDto)
        {
            if (outputArgDto is SbdfWriterOutputArgDto sdfWriterOutputArgDto)
            {
                return new SbdfWriterOutputArg(sdfWriterOutputArgDto);
            }
            // For a null outputArgDto, the GetType() call throws NullReferenceException before
            // this exception is built.
            throw new NotSupportedException($"Output type {outputArgDto.GetType()} can't be converted to {nameof(SbdfWriterOutputArg)}");
        }
    }
}
