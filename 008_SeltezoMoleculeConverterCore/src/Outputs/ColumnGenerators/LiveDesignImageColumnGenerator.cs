/*
 * Fetches a rendered PNG for each molecule from a remote server and returns it base64-encoded for
 * a binary SBDF image column. Initialize must run first: it stores the server URL and credentials
 * and creates the HTTP model. When neither a session ID nor an API token is given, it logs in to
 * obtain a session ID. A failed request is reported through Notifier and yields the shared
 * placeholder image instead of throwing.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Seltezo.LiveDesign.Client;
using GraphMolWrap;

namespace Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators
{
    [Export("LiveDesignImage", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LiveDesignImageColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        private string _liveDesignServerUrl;
        private string _liveDesignSessionId;
        private string _liveDesignApiToken;
        private LiveDesignModel _model;

        /// <summary>
        /// Runs once, before the first instance is created, and raises the process-wide default
        /// per-endpoint connection limit used by ServicePointManager to 20.
        /// </summary>
        static LiveDesignImageColumnGenerator()
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 20;
        }
        public LiveDesignImageColumnGenerator() : base("Structure <LiveReport Image>", "image/png", null)
        {
        }

        public override bool IsIOBound => true;

        /// <summary>
        /// Blocks the caller on the async fetch, which holds the real logic.
        /// </summary>
        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
            => GetColumnValueForMoleculeAsync(rdKitmolecule).GetAwaiter().GetResult();

        public override async Task<string> GetColumnValueForMoleculeAsync(ROMol rdKitmolecule)
        {
            // The molecule's "ID" property names the compound in the request path.
            var moleculeId = rdKitmolecule.getProp("ID");
            string url = _liveDesignServerUrl + "/livedesign/api/compounds/" + moleculeId + "?format=png&height=300&width=400&rowStructureHash=102&hash=null";
            // Starting from the placeholder means any failure below still returns a displayable
            // image.
            string image = GetDefaultValue();
            try
            {

                var response = await _model.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseContentRead, string.Empty, string.Empty, _liveDesignSessionId, _liveDesignApiToken, 5000);
                if (response.IsSuccessStatusCode)
                {

                    var file = await response.Content.ReadAsStreamAsync();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        await file.CopyToAsync(ms);
                        image = Convert.ToBase64String(ms.ToArray());
                    }
                }
                else
                {
                    Notifier.NotifyError("Error while getting LiveDesignImage: " + response.ReasonPhrase, null);
                }
            }
            catch (Exception ex)
            {
                Notifier.NotifyError("Error while getting LiveDesignImage", ex);
            }
            return image;
        }

        /// <summary>
        /// Must be called before any value is requested, because _model stays null until this runs.
        /// Initialize is not on the base class, so callers reach it through this concrete type.
        /// </summary>
        public void Initialize(string liveDesignServerUrl, string liveDesignLogin, string liveDesignPassword, string liveDesignSessionId, string liveDesignApiToken)
        {
            _liveDesignServerUrl = liveDesignServerUrl;
            _liveDesignSessionId = liveDesignSessionId;
            _liveDesignApiToken = liveDesignApiToken;
            _model = new LiveDesignModel("");
            // Login credentials are used only when both the session ID and the API token are
            // blank. A failed login leaves the session ID empty rather than null.
            if (string.IsNullOrWhiteSpace(liveDesignSessionId) && string.IsNullOrWhiteSpace(_liveDesignApiToken))
            {
                try
                {
                    _liveDesignSessionId = _model.GetJSessionId(_liveDesignServerUrl, liveDesignLogin, liveDesignPassword).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    Notifier?.NotifyError("Error while getting LiveDesign session ID", ex);
                    _liveDesignSessionId = String.Empty;
                }
            }
        }
    }
}
