/*
 * Shared application state and configuration contracts. eAlertInformation is a static class whose
 * properties any page can read or write. Values persist for the life of the process until
 * overwritten, and nothing here resets them. The remaining classes describe allowed indicators,
 * amount criteria made of three research sections with the same shape, and attachment column
 * references.
 */
using Monitor_Mobile.MVVM.Models;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    /// <summary>
    /// Every property is static and mutable with no locking, so the last writer wins and a value
    /// set for one alert remains visible when another alert is shown until it is replaced.
    /// </summary>
    public static class eAlertInformation
    {
        public static string resultCodeViewerAlertConfig { get; set; }
        public static string uuidStructureViewerAlert { get; set; }
        public static string nameStructureViewerAlert { get; set; }
        public static string uuidEvent { get; set; }
        public static string nameEvent { get; set; }
        public static string keyFilter { get; set; }
        public static string keyFilterValue { get; set; }
        public static string keyFilterName { get; set; }
        public static string keyFilterDescription { get; set; }        
        /// <summary>
        /// Reference-type properties such as these lists start as null until assigned, so readers
        /// must check before enumerating.
        /// </summary>
        public static List<dtParent> alertsParent { get; set; }        
        public static List<dtChilds> alertsChilds { get; set; }
        public static string grouper { get; set; }
        public static string valueColumnGrouper { get; set; }
        public static string uuidColumnGrouper { get; set; }
        /// <summary>
        /// Starts false, like the other bool here, until some code sets it.
        /// </summary>
        public static bool loadMainAlerts { get; set; }        

        // Info to anotation
        public static string SelectedAlertId { get; set; }

        /// <summary>
        /// The Selected* values are independent setters. Nothing keeps them consistent with one
        /// another or with SelectedAlertId.
        /// </summary>
        public static string SelectedIdentifierColumn { get; set; }

        public static string SelectedHour { get; set; }

        public static string SelectedDate { get; set; }

        public static double SelectedScore { get; set; }

        public static string SelectedColor { get; set; }

        //Info to detail transaction.
        public static string SelectedIdentifierDetail { get; set; }

        public static string hashAttachmentColumn { get; set; }
        public static string hashColumnValue { get; set; }
        public static string attachmentColumnName { get; set; }

        /// <summary>
        /// These coordinates default to 0.0 until assigned, so 0.0 cannot be told apart from "not
        /// set".
        /// </summary>
        public static double latitude { get; set; }
        public static double longitude { get; set; }

        public static string uuidQualificationType { get; set; }
        public static string nameQualificationType { get; set; }
        public static string uuidResultType { get; set; }
        public static string nameResultType { get; set; }
        public static string uuidActionTaken { get; set; }
        public static string nameActionTaken { get; set; }

        public static string selectedQualificationIcon { get; set; }

        /// <summary>
        /// indicators and allowedIndicators start null, like the other list properties.
        /// </summary>
        public static List<eQualificationIndicators> indicators { get; set; }

        public static List<eAllowedIndicators> allowedIndicators { get; set; }

        public static eAmountCriteria amountConfig { get; set; }

        /// <summary>
        /// The SignalR hub proxy and connection are kept in static properties, so every caller
        /// reaches the same instances. Starting, stopping and replacing them is left to the code
        /// that assigns them.
        /// </summary>
        public static Microsoft.AspNet.SignalR.Client.IHubProxy myhubProxy { get; set; }

        public static Microsoft.AspNet.SignalR.Client.HubConnection myhubConnection { get; set; }

        /// <summary>
        /// signalStatus is a free-form string with no fixed set of values enforced here.
        /// </summary>
        public static string signalStatus { get; set; }
    }

    /// <summary>
    /// A uuid of an allowed indicator plus whether it is calculated automatically.
    /// </summary>
    [DataContract]
    public class eAllowedIndicators
    {
        private string _uuid;
        private bool _automaticCalculation;

        [DataMember(EmitDefaultValue = false)]
        public string uuid
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        /// <summary>
        /// Unlike uuid, this member has no EmitDefaultValue = false, so false is still serialized.
        /// </summary>
        [DataMember]
        public bool automaticCalculation
        {
            get { return _automaticCalculation; }
            set { _automaticCalculation = value; }
        }
    }

    /// <summary>
    /// Has the same five members as eAmountLostResearch and eAmountSaveResearch, but the three
    /// types share no base class. A change to one shape has to be repeated in the other two.
    /// </summary>
    public class eAmountAvoidedResearch
    {
        private string _uuidIndicator;
        private bool _activeManualAlert;
        private string _uuidField;
        private string _uuidListValue;
        private eExpression _expression;

        public string uuidIndicator
        {
            get { return _uuidIndicator; }
            set { _uuidIndicator = value; }
        }

        public bool activeManualAlert
        {
            get { return _activeManualAlert; }
            set { _activeManualAlert = value; }
        }

        public string uuidField
        {
            get { return _uuidField; }
            set { _uuidField = value; }
        }

        public string uuidListValue
        {
            get { return _uuidListValue; }
            set { _uuidListValue = value; }
        }

        public eExpression expression
        {
            get { return _expression; }
            set { _expression = value; }
        }
    }

    /// <summary>
    /// Amount criteria for a structure-viewer alert: identity, a key field, and one section each
    /// for saved, lost and avoided amounts. It carries no DataContract attributes, so its
    /// serialized form follows the public property names.
    /// </summary>
    public class eAmountCriteria
    {
        private string _uuidStuctureViewerAlert;
        private string _name;
        private string _description;
        private string _uuidEvent;
        private string _keyField;
        private eAmountSaveResearch _amountSaveResearch;
        private eAmountLostResearch _amountLostResearch;
        private eAmountAvoidedResearch _amountAvoidedResearch;

        /// <summary>
        /// The public name is uuidStructureViewerAlert even though its backing field is spelled
        /// _uuidStuctureViewerAlert. Only the property name is visible to serializers.
        /// </summary>
        public string uuidStructureViewerAlert
        {
            get { return _uuidStuctureViewerAlert; }
            set { _uuidStuctureViewerAlert = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string uuidEvent
        {
            get { return _uuidEvent; }
            set { _uuidEvent = value; }
        }

        public string keyField
        {
            get { return _keyField; }
            set { _keyField = value; }
        }

        public eAmountSaveResearch amountSaveResearch
        {
            get { return _amountSaveResearch; }
            set { _amountSaveResearch = value; }
        }

        public eAmountLostResearch amountLostResearch
        {
            get { return _amountLostResearch; }
            set { _amountLostResearch = value; }
        }

        public eAmountAvoidedResearch amountAvoidedResearch
        {
            get { return _amountAvoidedResearch; }
            set { _amountAvoidedResearch = value; }
        }

        /// <summary>
        /// An auto-property, unlike the field-backed members above.
        /// </summary>
        public string uuid { get; set; }
    }

    public class eAmountLostResearch
    {
        private string _uuidIndicator;
        private bool _activeManualAlert;
        private string _uuidField;
        private string _uuidListValue;
        private eExpression _expression;

        public string uuidIndicator
        {
            get { return _uuidIndicator; }
            set { _uuidIndicator = value; }
        }

        public bool activeManualAlert
        {
            get { return _activeManualAlert; }
            set { _activeManualAlert = value; }
        }

        public string uuidField
        {
            get { return _uuidField; }
            set { _uuidField = value; }
        }

        public string uuidListValue
        {
            get { return _uuidListValue; }
            set { _uuidListValue = value; }
        }

        public eExpression expression
        {
            get { return _expression; }
            set { _expression = value; }
        }
    }

    public class eAmountSaveResearch
    {
        private string _uuidIndicator;
        private bool _activeManualAlert;
        private string _uuidField;
        private string _uuidListValue;
        private eExpression _expression;

        public string uuidIndicator
        {
            get { return _uuidIndicator; }
            set { _uuidIndicator = value; }
        }

        public bool activeManualAlert
        {
            get { return _activeManualAlert; }
            set { _activeManualAlert = value; }
        }

        public string uuidField
        {
            get { return _uuidField; }
            set { _uuidField = value; }
        }

        public string uuidListValue
        {
            get { return _uuidListValue; }
            set { _uuidListValue = value; }
        }

        public eExpression expression
        {
            get { return _expression; }
            set { _expression = value; }
        }
    }

    /// <summary>
    /// Names one column by its hash and display name. Both strings are omitted from the output when
    /// null.
    /// </summary>
    [DataContract]
    public class eAttachmentColumn
    {
        private string _hashColumn;
        private string _nameColumn;

        [DataMember(EmitDefaultValue = false)]
        public string hashColumn
        {
            get { return _hashColumn; }
            set { _hashColumn = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public string nameColumn
        {
            get { return _nameColumn; }
            set { _nameColumn = value; }
        }
    }
}
