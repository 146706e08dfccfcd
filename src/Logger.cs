using System;

/// <summary>
/// The game's static logger; each call is handed on to one RenmeTec.Logger.
/// </summary>
public static class Logger
{
	static readonly RenmeTec.Logger _logger = new RenmeTec.Logger("Game");

	public static void Debug(string message) { _logger.Debug(message); }
	public static void Info(string message, string textColor = "cyan") { _logger.Info(message, textColor); }
	public static void Warning(string message) { _logger.Warning(message); }
	public static void Error(string message) { _logger.Error(message); }
	public static void Exception(Exception e) { _logger.Exception(e); }
}
