/// <summary>
/// Log severities ordered from Verbose (0) to Error (3), followed by Count.
/// </summary>
public enum LogLevel
{
	Verbose = 0,
	Info,
	Warning,
	Error,
	
	Count
}
