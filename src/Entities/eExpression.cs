/*
 * Describes an expression and the items it depends on. eExpression adds a JSON value, an integer
 * type, analytic and historical expression strings, a grid flag and a dependence list to the
 * inherited uuid, name and description. The constructor fills every string with empty and the list
 * with a new list, so a new expression starts without null strings or a null list.
 */
using Monitor_Mobile.MVVM.Models;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    public class eExpression : genericEntity
    {

        [DataMember(EmitDefaultValue = false)]
        public string jsonValue
        {
            get { return _jsonValue; }
            set { _jsonValue = value; }
        }
        /// <summary>
        /// expressionType and isGrid have a plain DataMember, so 0 and false are still written,
        /// unlike the optional strings.
        /// </summary>
        [DataMember]
        public int expressionType
        {
            get { return _expressionType; }
            set { _expressionType = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string analyticExpression
        {
            get { return _analyticExpression; }
            set { _analyticExpression = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string historicalExpression
        {
            get { return _historicalExpression; }
            set { _historicalExpression = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public List<eExpressionDependence> dependences
        {
            get { return _dependences; }
            set { _dependences = value; }
        }

        [DataMember]
        public bool isGrid { get => _isGrid; set => _isGrid = value; }

        /// <summary>
        /// uuid, name and description are set here although they are declared in genericEntity.
        /// _isGrid is left alone, so it keeps its initializer value true.
        /// </summary>
        public eExpression()
        {
            uuid = string.Empty;
            name = string.Empty;
            description = string.Empty;
            _jsonValue = string.Empty;
            _expressionType = 0;
            _analyticExpression = string.Empty;
            _historicalExpression = string.Empty;
            _dependences = new List<eExpressionDependence>();
        }

        private string _jsonValue;
        private int _expressionType;
        private string _analyticExpression;
        private string _historicalExpression;
        private List<eExpressionDependence> _dependences;
        private bool _isGrid = true;
    }

    public class eExpressionDependence
    {
        [DataMember(EmitDefaultValue = false)]
        public string key
        { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string uuid
        { get; set; }
        [DataMember]
        public int line
        { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string shortDescription
        { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string description
        { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string token
        { get; set; }
        /// <summary>
        /// keyEq turns "accumulators" into "accumulator" and returns every other key unchanged,
        /// including null; the "lastTime" and "totalAccumulation" arms give back the same text.
        /// </summary>
        [IgnoreDataMember]
        public string keyEq { get => key switch { "accumulators" => "accumulator", "lastTime" => "lastTime", "totalAccumulation" => "totalAccumulation", _ => key }; }
    }
}
