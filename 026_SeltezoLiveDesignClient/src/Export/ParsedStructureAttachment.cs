/*
 * Groups 3D structure attachments first by entity id and then by a role key for ligand, protein or
 * truncated protein, with a set for each role. ParsedStructureAttachment checks a fetched
 * structure before filing it. A ligand needs exactly one attachment, and a protein needs one or
 * two, with at least one marked as a file upload or as truncated.
 * ParsedStructureAttachmentFiles<T> keeps the same two-level layout for files of any type and does
 * no checks. StructureAttachment equality compares only Id, so the same attachment added twice is
 * stored once.
 */
using Seltezo.LiveDesign.Client.Utils;
using System;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client.Export
{
    public class ParsedStructureAttachment
    {
        public ParsedStructureAttachment()
        {
            Data = new Dictionary<string, Dictionary<string, HashSet<StructureAttachment>>>();
        }

        /// <summary>
        /// List of ligand and protein structure for each entity ids
        /// </summary>
        public Dictionary<string, Dictionary<string, HashSet<StructureAttachment>>> Data { get; set; }

        /// <summary>
        /// Throws on zero attachments or on more than one. The checks come before any write, so a
        /// failed call leaves Data unchanged.
        /// </summary>
        public void AddLigand(string entityId, LiveDesignThreedStructure threedStructureOfTheLigand)
        {
            if (threedStructureOfTheLigand.StructureAttachments.Count == 0)
            {
                throw new Exception("An error occurred while getting the ligand structure: there are no structure attachments for this ligand");
            }

            if (threedStructureOfTheLigand.StructureAttachments.Count > 1)
            {
                throw new Exception("An error occurred while getting the ligand structure: there are multiple structure attachments for this ligand");
            }

            // The inner map and the role set are created on first use.
            if (!Data.ContainsKey(entityId))
            {
                Data[entityId] = new Dictionary<string, HashSet<StructureAttachment>>();
            }

            if (!Data[entityId].ContainsKey(LiveDesignPropertiesName.LIGAND))
            {
                Data[entityId].Add(LiveDesignPropertiesName.LIGAND, new HashSet<StructureAttachment>());
            }

            Data[entityId][LiveDesignPropertiesName.LIGAND].Add(threedStructureOfTheLigand.StructureAttachments[0]);
        }

        /// <summary>
        /// Accepts at most two attachments and files each one under a role picked by its
        /// StructureTransformation.
        /// </summary>
        public void AddProtein(string entityId, LiveDesignThreedStructure threedStructureOfTheProtein)
        {
            if (threedStructureOfTheProtein.StructureAttachments.Count == 0)
            {
                throw new Exception("An error occurred while getting the protein structure: there are no structure attachments for this protein");
            }

            if (threedStructureOfTheProtein.StructureAttachments.Count > 2)
            {
                throw new Exception("An error occurred while getting the protein structure: there are more than two structures attachments for this protein. There should be at max two structures, the file_upload and a truncated.");
            }

            // Find returns the first matching attachment, or null if none matches.
            var structureAttachment = threedStructureOfTheProtein.StructureAttachments.Find(el => el.StructureTransformation == LiveDesignPropertiesName.FILE_UPLOAD);

            var truncatedStructureAttachment = threedStructureOfTheProtein.StructureAttachments.Find(el => el.StructureTransformation == LiveDesignPropertiesName.TRUNCATED);

            // Example: two attachments whose transformations are neither file upload nor truncated
            // make this throw, and no entity entry is created.
            if (structureAttachment == null && truncatedStructureAttachment == null)
            {
                throw new Exception("An error occurred while getting the protein structure: there are no 'file_upload' structure attachments or 'truncated' structure attachments found for the protein");
            }
            
            // The entity entry is created only after every check has passed.
            if (!Data.ContainsKey(entityId))
            {
                Data[entityId] = new Dictionary<string, HashSet<StructureAttachment>>();
            }
            
            // Each attachment that was found goes to its own role. Example: one file-upload and
            // one truncated attachment put one item into the protein set and one into the
            // truncated-protein set.
            if (structureAttachment != null)
            {
                if (!Data[entityId].ContainsKey(LiveDesignPropertiesName.PROTEIN))
                {
                    Data[entityId].Add(LiveDesignPropertiesName.PROTEIN, new HashSet<StructureAttachment>());
                }

                Data[entityId][LiveDesignPropertiesName.PROTEIN].Add(structureAttachment);
            }
            
            if (truncatedStructureAttachment != null)
            {
                if (!Data[entityId].ContainsKey(LiveDesignPropertiesName.TRUNCATED_PROTEIN))
                {
                    Data[entityId].Add(LiveDesignPropertiesName.TRUNCATED_PROTEIN, new HashSet<StructureAttachment>());
                }

                Data[entityId][LiveDesignPropertiesName.TRUNCATED_PROTEIN].Add(truncatedStructureAttachment);
            }
        }
    }

    /// <summary>
    /// Same entity and role layout as ParsedStructureAttachment, but holding files of any type.
    /// Duplicates are dropped by T's default equality.
    /// </summary>
    public class ParsedStructureAttachmentFiles<T>
    {
        public ParsedStructureAttachmentFiles()
        {
            Data = new Dictionary<string, Dictionary<string, HashSet<T>>>();
        }

        /// <summary>
        /// List of ligand and protein structure for each entity ids
        /// </summary>
        public Dictionary<string, Dictionary<string, HashSet<T>>> Data { get; set; }

        public void AddLigand(string entityId, T ligandFile)
        {
            AddFile(entityId, LiveDesignPropertiesName.LIGAND, ligandFile);
        }

        /// <summary>
        /// Files go only under the plain protein key. Other roles need AddFile.
        /// </summary>
        public void AddProtein(string entityId, T proteinFile)
        {
            AddFile(entityId, LiveDesignPropertiesName.PROTEIN, proteinFile);
        }

        /// <summary>
        /// The role key is whatever string is passed in, and the entity and role containers are
        /// created when missing.
        /// </summary>
        public void AddFile(string entityId, string proteinOrLigandConstant, T file)
        {
            if (!Data.ContainsKey(entityId))
            {
                Data[entityId] = new Dictionary<string, HashSet<T>>();
            }

            if (!Data[entityId].ContainsKey(proteinOrLigandConstant))
            {
                Data[entityId].Add(proteinOrLigandConstant, new HashSet<T>());
            }

            Data[entityId][proteinOrLigandConstant].Add(file);
        }
    }
}
