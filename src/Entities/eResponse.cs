namespace Monitor_Mobile.Entities
{
    /// <summary>
    /// Raw outcome of a service call, holding the unparsed reply text and the request sent.
    /// </summary>
    public class eResponse
    {
        /// <summary>
        /// Success response.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if response is not successful.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Original format result value.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// The JSON text of the request that produced this response.
        /// </summary>
        public string jsonRequest { get; set; }
    }
}
