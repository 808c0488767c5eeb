/*
 * Turns library and protocol objects into the JSON the data function panel page reads, always
 * through the shared custom serializer settings. Protocols become a path, a description and input
 * and output lists. Data functions become plain lists, pages with paging figures or detailed
 * entries read from their models, and folders become bare paths.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionCore.Util;
using Seltezo.DataFunctionPanel.Utils;
using Spotfire.Dxp.Framework.Library;

namespace Seltezo.DataFunctionPanel.Mapper
{
    /// <summary>
    /// A protocol as the page shows it: its path, description and the data function inputs and
    /// outputs it maps to.
    /// </summary>
    public static class ProtocolMapper
    {
        /// <summary>
        /// Throws a DataFunctionException when a parameter has no data function form.
        /// </summary>
        public static JObject EntityToDTO(PipelineProtocolInfo p_protocolInfo, string p_protocolPath)
        {
            // Select is lazy, so each parameter is wrapped, and any DataFunctionException is
            // thrown, only when ToList below enumerates it, which is still inside this method.
            var l_inputs = p_protocolInfo.Parameters.Select(p => new DataFunctionInputParameter(p))
                .Select(p => new { p.Name, ParameterType = p.ParameterType.ToString(), p.Description, p.Optional });
            var l_outputs = p_protocolInfo.Results.Select(r => new DataFunctionOutputParameter(r))
                .Select(o => new { o.Name, ParameterType = o.ParameterType.ToString(), DataType = o.DataType.Name });
            // JObject.FromObject is given a serializer built from the custom settings, so this
            // object follows the same settings as the string mappers below.
            return JObject.FromObject(new { Path = p_protocolPath, p_protocolInfo.Description, Inputs = l_inputs.ToList(), Outputs = l_outputs.ToList() },
                JsonSerializer.Create(JsonSerializerCustomSettings.GetJsonSerializerCustomSettings()));
        }

        public static string EntityToJsonString(PipelineProtocolInfo p_protocolInfo, string p_protocolPath)
        {
            // JToken.ToString always writes indented JSON, so the formatting in the custom
            // settings has no effect at this step.
            return EntityToDTO(p_protocolInfo, p_protocolPath).ToString();
        }
    }

    /// <summary>
    /// Data functions of the library as the page lists them.
    /// </summary>
    public static class DataFunctionMapper
    {
        public static string EntitiesToJsonString(List<LibraryModelData> p_dataFunctions, bool p_withProtocol)
        {
            // The serializer itself enumerates the lazy Select, and an empty list gives an empty
            // JSON array.
            return JsonConvert.SerializeObject(p_dataFunctions.Select(d => ToDTO(d, p_withProtocol)), JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        public static string EntitiesToPageJsonString(List<LibraryModelData> p_dataFunctions, int p_pageNumber, int p_pageSize, int p_pageCount, int p_totalCount, bool p_withProtocol)
        {
            // The paging figures are written exactly as passed in; nothing here derives them or
            // checks them against the list's length.
            return JsonConvert.SerializeObject(new
            {
                DataFunctions = p_dataFunctions.Select(d => ToDTO(d, p_withProtocol)),
                PageNumber = p_pageNumber,
                PageSize = p_pageSize,
                PageCount = p_pageCount,
                TotalCount = p_totalCount
            }, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        /// <summary>
        /// With each function's keywords, caching and protocol path as its model holds them.
        /// </summary>
        public static string EntitiesToDetailedJsonString(LibraryModel p_libraryModel, List<LibraryModelData> p_dataFunctions)
        {
            return JsonConvert.SerializeObject(p_dataFunctions.Select(d =>
            {
                // A model is built for every function while it is serialized, and its
                // FunctionName, not the library title, becomes Title.
                DataFunctionModel l_model = p_libraryModel.CreateDataFunctionModel(d);
                return new { d.Id, Title = l_model.FunctionName, d.LibraryPath, l_model.ProtocolPath, l_model.Description, l_model.Keywords, AllowCache = l_model.AllowCaching };
            }), JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        private static object ToDTO(LibraryModelData p_dataFunction, bool p_withProtocol)
        {
            // With p_withProtocol false, the ProtocolPath member is still present but null;
            // whether it is written depends on the null handling of the custom settings.
            return new
            {
                p_dataFunction.Id,
                p_dataFunction.Title,
                p_dataFunction.LibraryPath,
                p_dataFunction.Description,
                p_dataFunction.LastModified,
                p_dataFunction.Created,
                ProtocolPath = p_withProtocol ? p_dataFunction.ProtocolPath : null
            };
        }
    }

    public static class LibraryFolderMapper
    {
        public static string EntitiesToJsonString(LibraryItemCollection p_folders)
        {
            // Only each item's Path is kept, which gives a JSON array of strings.
            return JsonConvert.SerializeObject(p_folders.Select(f => f.Path), JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }
    }
}
