/*
 * Declares four exception types, each named for a portfolio, CUSIP or experience-space failure;
 * none adds fields or logic, so callers tell them apart only by type, message and inner exception.
 */
using System;

[Serializable]
public class NoPositionsInPortfolio : Exception
{
    /// <summary>
    /// Without a message argument, Message falls back to Exception's generic default text.
    /// </summary>
    public NoPositionsInPortfolio() { }
    public NoPositionsInPortfolio(string message) : base(message) { }
    /// <summary>
    /// Supplying inner keeps the causing exception reachable through InnerException when a
    /// lower-level failure is rethrown as this type.
    /// </summary>
    public NoPositionsInPortfolio(string message, Exception inner) : base(message, inner) { }
    /// <summary>
    /// Being protected, this serialization-shaped constructor is reachable only from derived types
    /// or reflection-based serializers.
    /// </summary>
    protected NoPositionsInPortfolio(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}

public class PortfolioDoesNotExist : Exception
{
    public PortfolioDoesNotExist() { }
    public PortfolioDoesNotExist(string message) : base(message) { }
    public PortfolioDoesNotExist(string message, Exception inner) : base(message, inner) { }
    protected PortfolioDoesNotExist(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}

/// <summary>
/// Thrown by catching code as its own type, so a handler can separate it from the other three.
/// </summary>
public class CUSIPDoesNotExistInPortfolio : Exception
{
    public CUSIPDoesNotExistInPortfolio() { }
    public CUSIPDoesNotExistInPortfolio(string message) : base(message) { }
    public CUSIPDoesNotExistInPortfolio(string message, Exception inner) : base(message, inner) { }
    protected CUSIPDoesNotExistInPortfolio(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}

public class DatesDoNotExistInExperienceSpace : Exception
{
    public DatesDoNotExistInExperienceSpace() { }
    public DatesDoNotExistInExperienceSpace(string message) : base(message) { }
    public DatesDoNotExistInExperienceSpace(string message, Exception inner) : base(message, inner) { }
    protected DatesDoNotExistInExperienceSpace(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}
