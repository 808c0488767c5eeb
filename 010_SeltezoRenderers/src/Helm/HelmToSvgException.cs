/*
 * Carries the service's error text to the caller as the exception message.
 */
using System;

namespace Seltezo.Renderers.Helm
{
    public class HelmToSvgException : ApplicationException
    {
        public HelmToSvgException(string errorMessage) : base(errorMessage)
        {
        }
    }
}
