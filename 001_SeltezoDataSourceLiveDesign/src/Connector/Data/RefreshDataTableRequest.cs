/*
 * Names a data table to refresh together with the login to use. It can be built in code or read
 * from JSON.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{

    public class RefreshDataTableRequest
    {
        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }

        [JsonProperty("loginInfo")]
        public LiveDesignLoginInput LoginInfo { get; set; }

        public RefreshDataTableRequest(string dataTableName, LiveDesignLoginInput loginInfo)
        {
            DataTableName = dataTableName;
            LoginInfo = loginInfo;
        }

        /// <summary>
        /// Lets Json.NET construct the object and set both properties through their setters.
        /// </summary>
        public RefreshDataTableRequest()
        {
        }
    }
}
