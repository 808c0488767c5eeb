// Stands in for the host API: a data function definition as a library item, a JSON object of its
// name, executor type, description, caching, settings and parameters.
using System.Linq;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Library;

namespace Spotfire.Dxp.Data.DataFunctions
{
    internal static class DataFunctionLibrary
    {
        internal static LibraryItem Save(DataFunctionDefinition definition, LibraryManager libraryManager, LibraryItem folder, string title, LibraryItemMetadataSettings metadata)
        {
            var json = new JObject
            {
                ["functionName"] = definition.FunctionName,
                ["serviceType"] = definition.ServiceType.Name,
                ["description"] = definition.Description,
                ["allowCaching"] = definition.AllowCaching,
                ["settings"] = JObject.FromObject(definition.Settings),
                ["inputs"] = new JArray(definition.InputParameters.Select(p => new JObject
                {
                    ["name"] = p.Name,
                    ["displayName"] = p.DisplayName,
                    ["description"] = p.Description,
                    ["parameterType"] = p.ParameterType.ToString(),
                    ["isOptional"] = p.IsOptional,
                    ["allowedDataTypes"] = new JArray(p.AllowedDataTypes.Select(t => t.Name))
                })),
                ["outputs"] = new JArray(definition.OutputParameters.Select(p => new JObject
                {
                    ["name"] = p.Name,
                    ["displayName"] = p.DisplayName,
                    ["description"] = p.Description,
                    ["parameterType"] = p.ParameterType.ToString(),
                    ["settings"] = JObject.FromObject(p.Settings)
                }))
            };
            return libraryManager.WriteDataFunction(folder.Path.TrimEnd('/') + "/" + title, json, metadata);
        }

        internal static DataFunctionDefinition Load(LibraryItem item)
        {
            if (item.ItemType != LibraryItemType.DataFunction)
                throw new System.NotSupportedException("The library item " + item.Path + " is not a data function.");
            JObject json = JObject.Parse(System.IO.File.ReadAllText(item.File));
            string serviceType = (string)json["serviceType"];
            var builder = new DataFunctionDefinitionBuilder((string)json["functionName"], new TypeIdentifier(serviceType, serviceType))
            {
                Description = (string)json["description"],
                AllowCaching = (bool)json["allowCaching"]
            };
            foreach (JProperty setting in ((JObject)json["settings"]).Properties())
                builder.Settings[setting.Name] = (string)setting.Value;
            foreach (JObject input in json["inputs"])
            {
                var parameter = new InputParameterBuilder((string)input["name"], (ParameterType)System.Enum.Parse(typeof(ParameterType), (string)input["parameterType"]))
                {
                    DisplayName = (string)input["displayName"],
                    Description = (string)input["description"],
                    IsOptional = (bool)input["isOptional"]
                };
                foreach (JToken type in input["allowedDataTypes"])
                    parameter.AddAllowedDataType(DataType.FromName((string)type));
                builder.InputParameters.Add(parameter.Build());
            }
            foreach (JObject output in json["outputs"])
            {
                var parameter = new OutputParameterBuilder((string)output["name"], (ParameterType)System.Enum.Parse(typeof(ParameterType), (string)output["parameterType"]))
                {
                    DisplayName = (string)output["displayName"],
                    Description = (string)output["description"]
                };
                foreach (JProperty setting in ((JObject)output["settings"]).Properties())
                    parameter.Settings[setting.Name] = (string)setting.Value;
                builder.OutputParameters.Add(parameter.Build());
            }
            return builder.Build();
        }
    }
}
