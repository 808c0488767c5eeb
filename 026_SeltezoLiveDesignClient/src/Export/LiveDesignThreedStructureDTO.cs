using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Seltezo.LiveDesign.Client.Export
{
    /// <summary>
    /// This class is used to send requests to get the structures in SDF format from the entitiesIds (can be compounds ids in the global structure pool if this is a compound that has been registered)
    /// </summary>
    public class LiveDesignThreedStructureDTO
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id
        {
            get; set;
        }

        /// <summary>
        /// Whether the user has marked this structure as a favorite.
        /// </summary>
        [JsonProperty("favorite")]
        public bool Favorite
        { get; set; }

        /// <summary>
        /// The type of the structure.
        /// </summary>
        [JsonProperty("structure_type")]
        public string StructureType
        { get; set; }

        /// <summary>
        /// Unique identifier of the attachment containing the structure data. Can be null for non-file-based types of
        /// structures like alternate formats
        /// </summary>
        [JsonProperty("structure_attachments")]
        public List<StructureAttachmentDTO> StructureAttachments
        {
            get; set;
        }

        /// <summary>
        /// This is the id of the entity whose structure is linked
        /// For a ligand structure, entity id would be a ligand feature (Ligand allocation id, or _Design Proposal ....)
        /// For a receptor, this is a target
        /// </summary>
        [JsonProperty("entity_id")]
        public string EntityId
        {
            get; set;
        }

        /// <summary>
        /// Optional name for the structure.
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get; set;
        }

        /// <summary>
        /// File format of the structure (structureFile.fileFormat etc.)
        /// </summary>
        [JsonProperty("file_format")]
        public string FileFormat
        { get; set; }

        /// <summary>
        /// Starts with an empty attachment list. If the JSON holds an explicit null for
        /// "structure_attachments", it can still end up null after deserialization.
        /// </summary>
        public LiveDesignThreedStructureDTO()
        {
            StructureAttachments = new List<StructureAttachmentDTO>();
        }

        public LiveDesignThreedStructureDTO(string id, bool favorite, string structureType, List<StructureAttachmentDTO> structureAttachments, string entityId, string name, string fileFormat)
        {
            Id = id;
            Favorite = favorite;
            StructureType = structureType;
            StructureAttachments = structureAttachments;
            EntityId = entityId;
            Name = name;
            FileFormat = fileFormat;
        }
    }

    /// <summary>
    /// Wire form of StructureAttachment. Unlike the domain type, it does not override Equals or
    /// GetHashCode, so instances are compared by reference.
    /// </summary>
    public class StructureAttachmentDTO
    {
        /// <summary>
        /// The instance UID that comes from XeroDB which identify the attachment on S3. This is a unique ID per bucket
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// When there are multiple duplicates, we want to endure that the Id is unique and therefore generate a new entity with a different
        /// and unique ID while keeping the original identifier the Id coming from the database could be mutated
        /// here but never in java.
        /// </summary>
        [JsonProperty("attachment_alternate_id")]
        public string AttachmentAlternateId { get; set; }

        /// <summary>
        /// The type of the structure. Can come from the DB or be created when wrapping an alternate format into a threedStructure
        /// </summary>
        [JsonProperty("structure_transformation")]
        public string StructureTransformation { get; set; }

        public StructureAttachmentDTO(string id, string attachmentAlternateId, string structureTransformation)
        {
            Id = id;
            AttachmentAlternateId = attachmentAlternateId;
            StructureTransformation = structureTransformation;
        }
    }

    /// <summary>
    /// Converts between the JSON DTOs and the domain types. The attachment lists are always rebuilt
    /// as new lists, so the two sides never share list instances.
    /// </summary>
    public class LiveDesignThreedStructureMapper
    {
        /// <summary>
        /// A null attachment list on the domain side becomes an empty list in the DTO rather than
        /// null. Each attachment is copied field by field.
        /// </summary>
        public static LiveDesignThreedStructureDTO MapToDTO(LiveDesignThreedStructure domain)
        {
            var liveDesignThreedStructureDto = new LiveDesignThreedStructureDTO(domain.Id, domain.Favorite, domain.StructureType, new List<StructureAttachmentDTO>(),
                domain.EntityId, domain.Name, domain.FileFormat);
            if (domain.StructureAttachments != null)
            {
                foreach (var domainStructureAttachment in domain.StructureAttachments)
                {
                    liveDesignThreedStructureDto.StructureAttachments.Add(new StructureAttachmentDTO(domainStructureAttachment.Id,
                        domainStructureAttachment.AttachmentAlternateId, domainStructureAttachment.StructureTransformation));
                }
            }

            return liveDesignThreedStructureDto;
        }

        /// <summary>
        /// A null attachment list in the DTO becomes an empty list on the domain side. This means
        /// ParsedStructureAttachment can read Count on a mapped structure without getting a null
        /// reference.
        /// </summary>
        public static LiveDesignThreedStructure MapToDomain(LiveDesignThreedStructureDTO dto)
        {
            var liveDesignThreedStructure = new LiveDesignThreedStructure(dto.Id, dto.Favorite, dto.StructureType, new List<StructureAttachment>(),
                dto.EntityId, dto.Name, dto.FileFormat);
            if (dto.StructureAttachments != null)
            {
                foreach (var structureAttachmentDTO in dto.StructureAttachments)
                {
                    liveDesignThreedStructure.StructureAttachments.Add(new StructureAttachment(
                        structureAttachmentDTO.Id,
                        structureAttachmentDTO.AttachmentAlternateId,
                        structureAttachmentDTO.StructureTransformation));
                }
            }

            return liveDesignThreedStructure;
        }
    }
}
