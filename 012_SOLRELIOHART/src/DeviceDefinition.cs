using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    #region Paramter Group
    /// <summary>
    /// Represents a definition of the parameter group.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class ParameterGroupDefinition : ElementDefinition
    {}
    #endregion

    #region Reply
    /// <summary>
    /// Represents a definition of the hart reply.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class HartReplyDefinition : HartDataItemDefinition
    {}
    #endregion

    #region Request
    /// <summary>
    /// Represents a definition of the hart request.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class HartRequestDefinition : HartDataItemDefinition
    {}
    #endregion

    #region Sxtended Reply
    /// <summary>
    /// Represents a definition of the hart extension reply.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class HartExtensionReplyDefinition : HartDataItemDefinition
    {}
    #endregion

    #region Sxtended Request
    /// <summary>
    /// Represents a definition of the hart extension request.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class HartExtensionRequestDefinition : HartDataItemDefinition
    {}
    #endregion
}
