/*
 * Sqlite-net models for a job card and its parts: labor entries and line items point to a card
 * through JobCardId, and materials point to a line item through LineItemId. These links are plain
 * Guid fields with no foreign key attributes, so any joining happens outside these classes.
 * Jobcard itself carries customer, order, project and contact text.
 */
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class Jobcard
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string JobCardNo { get; set; }
        public string Customer { get; set; }

        public Guid? CustomerId { get; set; }

        public string PO { get; set; }
        public string ProjectName { get; set; }
        public string ITPNo { get; set; }

        public string OtherSpecifications { get; set; }

        public string CompanyJobNo { get; set; }
        public string CoatingProduct { get; set; }

        public string ProjectManager { get; set; }
        public string Inspector { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// One labor entry for a job card; Enabled has no initializer, so a new instance starts
    /// disabled.
    /// </summary>
    public class JobCardLabor
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string LaborId { get; set; }
        public string Assumptions { get; set; }
        public decimal BudgetPerson { get; set; }
        public decimal RatePerPerson { get; set; }
        public Guid JobCardId { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }

        public Boolean Enabled { get; set; }
    }

    /// <summary>
    /// One numbered pipe line on a job card; its pipe OD, WT, grade, type and length type are held
    /// as strings, not Guids.
    /// </summary>
    public class JobcardLineItem
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public int LineItem { get; set; }
        public Guid JobCardId { get; set; }

        public string PipeODId { get; set; }
        public string PipeWTId { get; set; }

        public string PipeGradeId { get; set; }

        public string PipeTypeId { get; set; }

        public string PipeLengthTypeId { get; set; }

        public string Manufacture { get; set; }
        public string Color { get; set; }

        public int? Count { get; set; }
        public decimal? Footage { get; set; }

        public string JobDescription { get; set; }

        public string Stencil { get; set; }
        public decimal? CutBackNorth { get; set; }
        public decimal? FBEToeNorth { get; set; }

        public decimal? CutBackSouth { get; set; }
        public decimal? FBEToeSouth { get; set; }

        public decimal? InsulationThickness { get; set; }

        public decimal? TotalFootage { get; set; }


        public decimal? AverageJointLength { get; set; }
        public decimal? MoldSpeed { get; set; }

        /// <summary>
        /// Computed on each read from three fields: for PipeODId "12", PipeWTId "0.5" and Color
        /// "Red" it gives "12 OD x 0.5   Colorband: Red", with three spaces before Colorband; a
        /// null part becomes empty text.
        /// </summary>
        public string Description { get { return PipeODId + " OD x " + PipeWTId + "   Colorband: " + Color; } }

        public decimal? CoatingHrsDay { get; set; }
        public decimal? PlantHrsDay { get; set; }
        public string ProductionNotes { get; set; }
    }

    /// <summary>
    /// A material budgeted for one line item, linked through LineItemId; it can hold both a
    /// MaterialTypeId and MaterialType text.
    /// </summary>
    public class JobCardLineItemMaterial
    {

        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid? MaterialTypeId { get; set; }
        public string MaterialType { get; set; }
        public string Description { get; set; }
        public decimal? BudgetQty { get; set; }
        public decimal? RatePerUOM { get; set; }
        public decimal? MultiplicationFactorRatio { get; set; }
        public decimal? Density { get; set; }
        public Guid LineItemId { get; set; }

        /// <summary>
        /// Starts false for new instances, as in JobCardLabor.
        /// </summary>
        public Boolean Enabled { get; set; }


    }
}
