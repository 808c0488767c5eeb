/*
 * Pairs LiveDesignSbdfWriter with its output argument: CreateOutputArg accepts only a
 * LiveDesignSbdfWriterOutputArgDto and wraps it, throwing NotSupportedException for any other
 * type.
 */
using System;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.Core
{
    public class LiveDesignSbdfWriterFactory : IWriterFactory
    {
        public IMoleculesWriter CreateWriter()
        {
            return new LiveDesignSbdfWriter();
        }
        
        public WriterOutputArg CreateOutputArg(WriterOutputArgDto outputArgDto)
        {
            if (outputArgDto is LiveDesignSbdfWriterOutputArgDto sdfWriterLiveDesignOutputArgDto)
            {
                return new LiveDesignSbdfWriterOutputArg(sdfWriterLiveDesignOutputArgDto);
            }
            // For a null outputArgDto, outputArgDto.GetType() throws NullReferenceException before
            // this exception is created.
            throw new NotSupportedException($"Output type {outputArgDto.GetType()} can't be converted to {nameof(LiveDesignSbdfWriterOutputArg)}");
        }
    }
}
