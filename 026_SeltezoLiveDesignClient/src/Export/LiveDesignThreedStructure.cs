using Seltezo.LiveDesign.Client.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Seltezo.LiveDesign.Client.Export
{
    /// <summary>
    /// This class is used to send requests to get the structures in SDF format from the entitiesIds (can be compounds ids in the global structure pool if this is a compound that has been registered)
    /// </summary>
    public class LiveDesignThreedStructure
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Whether the user has marked this structure as a favorite.
        /// </summary>
        public bool Favorite { get; set; }

        /// <summary>
        /// The type of the structure.
        /// </summary>
        public string StructureType { get; set; }

        /// <summary>
        /// Unique identifier of the attachment containing the structure data. Can be null for non-file-based types of
        /// structures like alternate formats
        /// </summary>
        public List<StructureAttachment> StructureAttachments
        {
            get; set;
        }


        /// <summary>
        /// This is the id of the entity whose structure is linked
        /// For a ligand structure, entity id would be a ligand feature (Ligand allocation id, or _Design Proposal ....)
        /// For a receptor, this is a target
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// Optional name for the structure.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// File format of the structure (structureFile.fileFormat etc.)
        /// </summary>
        public string FileFormat { get; set; }

        /// <summary>
        /// The parameterless constructor guarantees a non-null attachment list. The full
        /// constructor stores whatever list is passed, including null.
        /// </summary>
        public LiveDesignThreedStructure()
        {
            StructureAttachments = new List<StructureAttachment>();
        }

        public LiveDesignThreedStructure(string id, bool favorite, string structureType, List<StructureAttachment> structureAttachments, string entityId, string name, string fileFormat)
        {
            Id = id;
            Favorite = favorite;
            StructureType = structureType;
            // The caller's list is stored by reference, so later changes to it show through this
            // structure.
            StructureAttachments = structureAttachments;
            EntityId = entityId;
            Name = name;
            FileFormat = fileFormat;
        }
    }

    /// <summary>
    /// Equality and the hash code use only Id. So in a HashSet, two attachments with the same Id
    /// but a different AttachmentAlternateId or StructureTransformation collapse into one, and the
    /// first one added is kept.
    /// </summary>
    public class StructureAttachment
    {
        /// <summary>
        /// The instance UID that comes from XeroDB which identify the attachment on S3. This is a unique ID per bucket
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// When there are multiple duplicates, we want to endure that the Id is unique and therefore generate a new entity with a different
        /// and unique ID while keeping the original identifier the Id coming from the database could be mutated
        /// here but never in java.
        /// </summary>
        public string AttachmentAlternateId { get; set; }

        /// <summary>
        /// The type of the structure. Can come from the DB or be created when wrapping an alternate format into a threedStructure
        /// </summary>
        public string StructureTransformation { get; set; }

        public StructureAttachment(string id, string attachmentAlternateId, string structureTransformation)
        {
            Id = id;
            AttachmentAlternateId = attachmentAlternateId;
            StructureTransformation = structureTransformation;
        }

        public override bool Equals(object obj)
        {
            if (obj is StructureAttachment attachment)
            {
                return Id == attachment.Id;
            }

            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 1319733779;
            // The hash depends only on Id, matching Equals. A null Id hashes the same for every
            // instance, so those attachments are all equal to each other.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);

            return hashCode;
        }
    }
}
