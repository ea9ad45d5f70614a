/*
 * Shapes a qualification request. eQualification carries the token, the structure viewer alert
 * uuid, grouping and filter flags and the nested Qualification; its last four members are typed
 * object and pass on whatever value they hold. Qualification holds the chosen result type,
 * qualification type, action and pending type uuids, the reminder and client dates, a comment,
 * indicators, amount criteria and the list of alerts being qualified. eQualificationIndicators is
 * a separate indicator shape whose value is a decimal.
 */
using System.Collections.Generic;
using Monitor_Mobile.MVVM.Models;

namespace Monitor_Mobile.Entities
{
    public class eQualification
    {
        public string uuidToken { get; set; }
        public bool pending { get; set; }
        public string uuidStructureViewerAlert { get; set; }
        public bool multiple { get; set; }
        public string grouperHash { get; set; }
        public bool detailByFilter { get; set; }
        public Qualification qualification { get; set; }
        public object uriWcfAutomatic { get; set; }
        public object parameters { get; set; }
        public object uuidMethod { get; set; }
        public object uuidWcf { get; set; }
    }


    public class Qualification
    {
        public string uuidResultType { get; set; }
        public string uuidQualificationType { get; set; }
        public string uuidAction { get; set; }
        /// <summary>
        /// This pending flag sits inside the nested Qualification and is separate from the pending
        /// flag on eQualification, so each one is set on its own.
        /// </summary>
        public bool pending { get; set; } 
        public string uuidPendingType { get; set; }
        public DateTimePlus reminder { get; set; }
        public string reminderNote { get; set; }
        public string comment { get; set; }
        public List<indicators> indicators { get; set; }
        public List<eAllowedIndicators> allowedIndicatorsArray { get; set; }
        public DateTimePlus clientDate { get; set; }
        public Amountcriteriaparams amountCriteriaParams { get; set; }
        public List<Qualifyalert> qualifyAlerts { get; set; }
        public string keyFilter { get; set; }
        public string keyFilterValue { get; set; }
        public eDateParams dateParams { get; set; }
    }

    public class Amountcriteriaparams
    {
        public string grouper { get; set; }
        public string uuidStructureViewerAlert { get; set; }
        public List<string> eventList { get; set; }
        /// <summary>
        /// amountConfig starts as an empty list, so it is never null unless null is assigned;
        /// eventList and the other members start as null.
        /// </summary>
        public List<eAmountCriteria> amountConfig { get; set; } = new List<eAmountCriteria>();
    }

    public class Qualifyalert
    {
        public string alertID { get; set; }
        public bool qualified { get; set; }
        public string grouperValue { get; set; }
        public DateTimePlus transactionDate { get; set; }
        public string transactionId { get; set; }
        public string uuidEvent { get; set; }
        public string uuidAvailableBalance { get; set; }
        public string uuidAmountField { get; set; }
        public string keyFieldValue { get; set; }
    }


    public class eQualificationIndicators
    {
        private bool _automaticCalculation;
        private string _name;
        /// <summary>
        /// nameUnique and uuid are strings here, unlike the object-typed members of the indicators
        /// class.
        /// </summary>
        private string _nameUnique;
        private string _uuid;
        private bool _editable;
        private decimal _value;

        public bool automaticCalculation
        {
            get { return _automaticCalculation; }
            set { _automaticCalculation = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string nameUnique
        {
            get { return _nameUnique; }
            set { _nameUnique = value; }
        }

        public string uuid
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        public bool editable
        {
            get { return _editable; }
            set { _editable = value; }
        }
        public decimal value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
