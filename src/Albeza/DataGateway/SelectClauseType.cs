namespace Albeza.DataGateway
{
    /// <summary>
    /// Clause added to a SELECT written by hand; NONE runs the statement as it is.
    /// </summary>
    public enum SelectClauseType
    {
        NONE
    }
}
