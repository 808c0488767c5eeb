/*
 * Plain shapes the panel page sends or receives as JSON: a data function to write, sort and search
 * settings with paging, a protocol path by id and a hidden protocol root. The last two are set
 * only through their constructors.
 */
using System;
using System.Collections.Generic;

namespace Seltezo.DataFunctionPanel.DTO
{
    /// <summary>
    /// A data function as the page creates, edits or deletes it.
    /// </summary>
    public class DataFunctionWriteDTO
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string LibraryPath { get; set; }
        public string ProtocolPath { get; set; }
        public string Description { get; set; }
        public List<string> Keywords { get; set; }
        public bool AllowCache { get; set; }
    }

    public class SortByDTO
    {
        public string Name { get; set; }
        public string Direction { get; set; }
    }

    public class SortAndFilterDTO
    {
        public string SearchText { get; set; }
        /// <summary>
        /// Starts as an empty list, so a request whose JSON leaves out the sort has nothing to loop
        /// over instead of null.
        /// </summary>
        public List<SortByDTO> SortBy { get; set; } = new List<SortByDTO>();
    }

    public class PageRequestDTO : SortAndFilterDTO
    {
        public string PageSize { get; set; }
        public int PageNumber { get; set; }
    }

    public class ProtocolPathDTO
    {
        public ProtocolPathDTO(Guid p_id, string p_protocolPath)
        {
            Id = p_id;
            ProtocolPath = p_protocolPath;
        }

        public Guid Id { get; }
        public string ProtocolPath { get; }
    }

    public class ProtocolsHiddenRootDTO
    {
        public ProtocolsHiddenRootDTO(string p_hiddenRoot)
        {
            HiddenRoot = p_hiddenRoot;
        }

        public string HiddenRoot { get; }
    }
}
