namespace Basler.Pylon {
    /// <summary>
    /// Defines the possible parameter relations. 
    /// </summary>
    public enum ParameterRelation {
            /// <summary>
            /// Indicates parameter has category input.
            /// </summary>
            ParameterIsCategoryOf,

            /// <summary>
            /// Indicates parameter has selector input.
            /// </summary>
            ParameterSelects,

            /// <summary>
            /// Indicates parameter has selected parameter(s).
            /// </summary>
            ParameterIsSelectedBy
        }
}
