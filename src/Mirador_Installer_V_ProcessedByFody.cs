/// <summary>
/// Holds two internal string constants recording tool version strings; nothing executes here.
/// </summary>
internal class Mirador_Installer_V_ProcessedByFody
{
    internal const string FodyVersion = "6.9.3.0";
    internal const string Costura = "6.2.0";
}
