namespace Bedrock.Testing.Goo
{
    /// <summary>Outcome of an assertion.</summary>
    public enum TestStatus { Pass, Fail }
}
