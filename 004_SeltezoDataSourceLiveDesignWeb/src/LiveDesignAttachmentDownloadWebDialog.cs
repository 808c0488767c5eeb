/*
 * Shows a one-page web prompt that hands a LiveDesign attachment held by the model to the browser,
 * then reports back how the hand-off ended. The server writes either a download URL or the file
 * bytes as base64 into data attributes of a hidden div, next to three empty hidden inputs. The
 * client script opens the URL in a new tab or writes the bytes through the browser save-file
 * picker. It then records the outcome in those inputs and clicks a footer button to finish or
 * cancel. When the page is left, the three input values are copied into the model; validation
 * never blocks, so the outcome travels only through those values.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;

using Seltezo.DataSource.LiveDesign.Images;

using log4net;

using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Web.Forms;

using static Seltezo.DataSource.LiveDesign.Images.LiveDesignAttachmentDownloadModel;

namespace Seltezo.DataSource.LiveDesign.Web
{
    public class LiveDesignAttachmentDownloadWebDialog
    : CustomWizardPromptControl
    {
        /// <summary>
        /// Builds a wizard prompt with exactly one page, which shares the caller's model instance.
        /// </summary>
        public LiveDesignAttachmentDownloadWebDialog(
            LiveDesignAttachmentDownloadModel model)
        {
            AddPage(new LiveDesignAttachmentDownloadWebDialogPage(
                model));
        }
    }

    public class LiveDesignAttachmentDownloadWebDialogPage
        : CustomWizardPromptControlPage
    {
        /// <summary>
        /// These ids must match the hidden input ids in the markup and the ids the script writes.
        /// Changing one side alone makes OnLeavePageCore read the wrong field.
        /// </summary>
        private const string SavedFileFieldId = "savedFile";
        private const string SaveErrorFieldId = "saveError";
        private const string DownloadedThroughLiveDesignFieldId = "downloadedThroughLiveDesign";

        private readonly LiveDesignAttachmentDownloadModel _model;
        public LiveDesignAttachmentDownloadWebDialogPage(
            LiveDesignAttachmentDownloadModel model)
        : base("Download LiveDesign attachment")
        {
            _model = model;
            // FilePath is reset to empty every time a page is built, whatever value the model
            // carried in.
            _model.FilePath = string.Empty;
        }

        protected override void OnGetContentsCore(HtmlTextWriter writer)
        {
            // A null DownloadedFile becomes an empty string. In the script, base64ToBlob('') still
            // returns a Blob object, which is truthy, so the save-picker branch can run with a
            // zero-byte file when no URL is set.
            string downloadField = _model.DownloadedFile != null ? Convert.ToBase64String(_model.DownloadedFile) : string.Empty;
            string downloadUrl = _model.DownloadUrl;

            // The markup starts with the spinner visible, the check mark hidden (its display is
            // none until 'shown' is added) and the Save button hidden. Text and attribute values
            // are HTML-encoded. The base64 payload goes in as is, since its characters need no
            // encoding inside a quoted attribute.
            writer.WriteLine(@$"
        <style>
            .connector-downloading {{
                display: flex;
                flex-direction: column;
                justify-content: center;
                align-items: center;
                height: 100%;
            }}
            .connector-icon {{
                display: inline-block;
                width: 70px;
                height: 70px;
            }}
            .connector-spinner {{
                animation: rotate 1.4s linear infinite;
                color: #91adff;
            }}
            .connector-ok {{
                display: none;
                color: #4caf50;
            }}
            .shown {{
                display: inline-block;
            }}
            .connector-button {{
                margin: 5px;
            }}
            .hidden {{
                display: none !important;
            }}
            @keyframes rotate {{
                100% {{
                    transform: rotate(360deg);
                }}
            }}
        </style>
        <div class=""connector-downloading"">
        <div id=""liveDesignAttachment"" 
             data-attachment=""{downloadField}""
             data-download-url=""{HttpUtility.HtmlAttributeEncode(downloadUrl)}""
             data-filename=""{HttpUtility.HtmlAttributeEncode(_model.FileName)}"" 
             data-extension=""{HttpUtility.HtmlAttributeEncode(Path.GetExtension(_model.FileName))}"" 
             data-type=""{HttpUtility.HtmlAttributeEncode(GetMimeType())}"" 
             style=""display: none;""></div>
        <input type=""hidden"" id=""saveError"" value="""" />
        <input type=""hidden"" id=""savedFile"" value="""" />
        <input type=""hidden"" id=""downloadedThroughLiveDesign"" value="""" />
        <div class=""connector-icon connector-ok"">
            <svg version=""1.1"" xmlns=""http://www.w3.org/2000/svg"" x=""0px"" y=""0px"" viewBox=""0 0 24 24"">
                <g fill=""currentColor"">
                    <path d=""M9 16.2 4.8 12l-1.4 1.4L9 19 21 7l-1.4-1.4z""></path>
                </g>
            </svg>
        </div>
        <div class=""connector-icon connector-spinner"">
            <svg version=""1.1"" xmlns=""http://www.w3.org/2000/svg"" x=""0px"" y=""0px"" viewBox=""0 0 70 70"" enablebackground=""new 0 0 70 70"">
            <g fill=""currentColor"">
            <circle class=""connector-loader-anim"" cx=""34.5"" cy=""7.5"" r=""6.5""></circle>
            <circle class=""connector-loader-anim"" cx=""55.5"" cy=""15.5"" r=""6.5""></circle>
            <circle class=""connector-loader-anim"" cx=""62.5"" cy=""35.5"" r=""6.5""></circle>
            <circle class=""connector-loader-anim"" cx=""55.5"" cy=""55.5"" r=""6.5""></circle>
            <circle class=""connector-loader-anim"" cx=""34.5"" cy=""62.5"" r=""6.5""></circle>
            <circle class=""connector-loader-anim"" cx=""14.5"" cy=""55.5"" r=""6.5""></circle>
            <circle class=""connector-loader-anim"" cx=""7.5"" cy=""35.5"" r=""6.5""></circle>
            <circle class=""connector-loader-anim"" cx=""14.5"" cy=""15.5"" r=""6.5""></circle>
            </g>
            </svg>
        </div>
        <div id=""connector-download-label"">Downloading {HttpUtility.HtmlEncode(_model.FileName)}...</div>
        <button id=""connector-save-file-btn"" type=""button"" class=""sf-element-button connector-button hidden"" onclick=""downloadBlob()"">Save File</button>
        </div>");
        }

        /// <summary>
        /// Path.GetExtension keeps the leading dot and the switch compares case-sensitively. For
        /// example, "notes.md" gives "text/markdown", while "notes.MD" falls through to
        /// MimeMapping.GetMimeMapping. The result feeds both data-type and the picker's accept
        /// list.
        /// </summary>
        private string GetMimeType()
        {
            return Path.GetExtension(_model.FileName) switch
            {
                ".md" => "text/markdown",
                ".svg" => "image/svg+xml",
                ".wasm" => "application/wasm",
                _ => MimeMapping.GetMimeMapping(_model.FileName)
            };
        }

        protected override void OnGetScriptsCore(StringBuilder builder)
        {
            // Decodes with atob into a binary string, then copies character codes into Uint8Arrays
            // in slices of sliceSize characters. For example, 1200 decoded characters give slices
            // of 512, 512 and 176, and the Blob is built from those arrays with the given content
            // type.
            builder.AppendLine(@"
function base64ToBlob(base64String, contentType = '', sliceSize = 512) {
    const byteCharacters = atob(base64String); // Decode Base64 string
    const byteArrays = [];

    for (let offset = 0; offset < byteCharacters.length; offset += sliceSize) {
        const slice = byteCharacters.slice(offset, offset + sliceSize);
        const byteNumbers = new Array(slice.length);

        for (let i = 0; i < slice.length; i++) {
            byteNumbers[i] = slice.charCodeAt(i);
        }

        const byteArray = new Uint8Array(byteNumbers);
        byteArrays.push(byteArray);
    }

    return new Blob(byteArrays, { type: contentType });
}");
            // downloadBlob clears the status inputs, then prefers the URL: it opens a tab and sets
            // the flag to 'true'. Otherwise it saves the blob through showSaveFilePicker. On
            // success it clicks the first footer button; on cancel it clicks the secondary one. An
            // AbortError counts as a cancel. Any other error is retried after 1 s while
            // downloadTries is below 3, so there are up to four attempts. Because of that order, a
            // SecurityError shows the Save button only once the retries are used up. Remaining
            // errors are written to saveError and no button is clicked.
            builder.AppendLine(@"
async function displaySaveButton() { 
    document.querySelector('.connector-spinner').classList.add('hidden');
    document.querySelector('.connector-ok').classList.add('shown');
    document.querySelector('#connector-download-label').innerText = 'Download Ok.';
    document.querySelector('#connector-save-file-btn').classList.remove('hidden');
}

async function downloadBlob(isRerun = false, downloadTries = 0) {
    let isSuccess = false;
    let isCancel = false;
    try {
        document.getElementById('saveError').value = '';
        document.getElementById('savedFile').value = '';
        const attachmentField = document.getElementById('liveDesignAttachment');
        const downloadUrl = attachmentField.getAttribute('data-download-url');
        const blob = base64ToBlob(attachmentField.getAttribute('data-attachment'), attachmentField.getAttribute('data-type'));
          
        if (downloadUrl) {
            window.open(downloadUrl, '_blank');
            document.getElementById('downloadedThroughLiveDesign').value = 'true';
            isSuccess = true
        } else if (blob) { 
            const mimeType = attachmentField.getAttribute('data-type')
            const options = { 
                suggestedName: attachmentField.getAttribute('data-filename'),
                types: [{
                    description: 'LiveDesign attachment',
                    accept: { [mimeType]: [attachmentField.getAttribute('data-extension')] }
                }]             
            };
            const fileHandle = await window.showSaveFilePicker(options);
            if (fileHandle) {
                const writableStream = await fileHandle.createWritable();
                await writableStream.write(blob);
                await writableStream.close();
                document.getElementById('savedFile').value = fileHandle.name;
                isSuccess = true;
            } else {
                document.getElementById('saveError').value = 'No file selected';
                document.getElementById('savedFile').value = '';
                isCancel = true;
            }
        }
    } catch (error) {
        if (error && error.name === 'AbortError') {
            document.getElementById('saveError').value = 'Download canceled';
            document.getElementById('savedFile').value = '';
            isCancel = true;
        } else if (downloadTries < 3) {
            setTimeout(() => {
                console.warn('Error while downloading file, retrying', error);
                downloadBlob(true, downloadTries + 1);
            }, 1000);
        }  else if (error && error.name === 'SecurityError') {
            displaySaveButton();
        } else {
            console.error('Error while downloading file', error);
            document.getElementById('saveError').value = `Error while downloading file ${error}`;
            document.getElementById('savedFile').value = '';
        }
    } finally {
        if (isSuccess) {
            document.querySelector('.footer-button-group > .sf-element-button').click();       
        } else if (isCancel) {
            document.querySelector('.footer-button-group > .sf-element-button.sfpc-secondary').click();       
        }
    }
}");

            // Stretches the form and hides the first footer button; the script still clicks it
            // programmatically. With transient user activation, the download starts after 1 s,
            // since both window.open and showSaveFilePicker may need that activation. Without it,
            // a URL is opened straight away and the form submits after 2 s. Otherwise, the Save
            // button appears after 3 s, so the user's own click supplies the activation.
            builder.AppendLine(@"
document.getElementById('promptForm').style.height = '100%';
document.querySelector('.footer-button-group > .sf-element-button').style.display = 'none';
if (navigator.userActivation.isActive) {
    setTimeout(() => {
        downloadBlob();
    }, 1000);    
} else {
    const attachmentField = document.getElementById('liveDesignAttachment');
    const downloadUrl = attachmentField.getAttribute('data-download-url');
    if (downloadUrl) {
            window.open(downloadUrl, '_blank');
            document.getElementById('downloadedThroughLiveDesign').value = 'true';
            isSuccess = true
            setTimeout(() => {
                document.querySelector('.footer-button-group > .sf-element-button').click();
            }, 2000);
    } else {
        setTimeout(() => {
            displaySaveButton();
        }, 3000); 
    }
}");
        }

        /// <summary>
        /// The flag input holds 'true' only when a URL was opened and stays empty otherwise.
        /// savedFile holds the picked file name, and saveError holds the cancel or error text.
        /// </summary>
        protected override void OnLeavePageCore(FormData data)
        {
            _model.SavedFile = data.GetStringValue(SavedFileFieldId);
            _model.IsDownloadedThroughLiveDesignServer = data.GetBoolValue(DownloadedThroughLiveDesignFieldId);
            _model.ErrorMessage = data.GetStringValue(SaveErrorFieldId);
        }

        /// <summary>
        /// Always passes. A failed or cancelled download shows up through ErrorMessage and
        /// SavedFile in the model, not by keeping the page open.
        /// </summary>
        protected override bool OnValidatePromptCore(FormData data)
        {
            return true;
        }
    }
}
