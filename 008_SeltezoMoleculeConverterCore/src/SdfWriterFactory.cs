/*
 * Supplies SdfWriter instances and wraps an SdfWriterOutputArgDto into an SdfWriterOutputArg; any
 * other DTO type gets NotSupportedException.
 */
using System;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.Core
{
    public class SdfWriterFactory : IWriterFactory
    {
        public IMoleculesWriter CreateWriter()
        {
            return new SdfWriter();
        }
        
        public WriterOutputArg CreateOutputArg(WriterOutputArgDto outputArgDto)
        {
            if (outputArgDto is SdfWriterOutputArgDto sdfWriterOutputArgDto)
            {
                return new SdfWriterOutputArg(sdfWriterOutputArgDto);
            }
            // For a null outputArgDto, the GetType() call throws NullReferenceException before
            // this exception is built.
            throw new NotSupportedException($"Output type {outputArgDto.GetType()} can't be converted to {nameof(SdfWriterOutputArg)}");
        }
    }
}
