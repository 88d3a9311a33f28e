/// <summary>
/// Holds two internal constants recording the Fody and Costura version strings.
/// </summary>
internal class ElveDor_ProcessedByFody
{
    internal const string FodyVersion = "6.5.5.0";
    internal const string Costura = "5.7.0";
}
