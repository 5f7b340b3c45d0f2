/*
 * Holds one labor usage row of a production summary as bindable properties, each setter passing
 * its backing field and new value to SetProperty inherited from BaseViewModel. The row keeps the
 * AddProductionSummaryViewModel it was created with, and no value here is computed from another,
 * so hours, costs and variance are only what callers assign.
 */
using System;

namespace Ellatia.MoldingModule.App.ViewModels
{
    public class ProductionSummaryLaborUsageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once by the constructor; this class only stores it.
        /// </summary>
        private AddProductionSummaryViewModel _productionSummaryViewModel;
        private Guid _id;
        private Guid _productionCardSummaryId;
        private string _laborType;
        private decimal _laborCnt;
        private decimal _laborActualHrs;
        private decimal _theorethical;
        private decimal _plannedCost;
        private decimal _actualCost;
        private decimal _variance;

        /// <summary>
        /// A null argument is stored as is, since no check is made.
        /// </summary>
        public ProductionSummaryLaborUsageViewModel( AddProductionSummaryViewModel productionSummaryViewModel)
        {
            _productionSummaryViewModel = productionSummaryViewModel;
        }
        public Guid Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }
        /// <summary>
        /// Links the row to its summary by Guid; nothing here fills it from the parent reference.
        /// </summary>
        public Guid ProductionCardSummaryId
        {
            get => _productionCardSummaryId;
            set => SetProperty(ref _productionCardSummaryId, value);
        }
        public string LaborType
        {
            get => _laborType;
            set => SetProperty(ref _laborType, value);
        }
        public decimal LaborCnt
        {
            get => _laborCnt;
            set => SetProperty(ref _laborCnt, value);
        }
        public decimal LaborActualHrs
        {
            get => _laborActualHrs;
            set => SetProperty(ref _laborActualHrs, value);
        }
        public decimal Theorethical
        {
            get => _theorethical;
            set => SetProperty(ref _theorethical, value);
        }
        public decimal PlannedCost
        {
            get => _plannedCost;
            set => SetProperty(ref _plannedCost, value);
        }
        public decimal ActualCost
        {
            get => _actualCost;
            set => SetProperty(ref _actualCost, value);
        }
        /// <summary>
        /// Not recomputed when PlannedCost or ActualCost change.
        /// </summary>
        public decimal Variance
        {
            get => _variance;
            set => SetProperty(ref _variance, value);
        }
    }
}
