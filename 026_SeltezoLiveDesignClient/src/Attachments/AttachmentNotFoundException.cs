/*
 * Signals an attachment id with no match, and its message embeds that id.
 */
using System;

namespace Seltezo.LiveDesign.Client.Attachments
{
    public class AttachmentNotFoundException : ApplicationException
    {
        public AttachmentNotFoundException(string attachmentId) : base($"Attachment with id {attachmentId} not found")
        {            
        }
    }
}
