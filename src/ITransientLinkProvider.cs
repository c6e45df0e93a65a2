using System;
using System.Reflection;

/// <summary>
/// An object that publishes its own linked properties to TransientLink.ForEach, each under an id
/// starting with prefix.
/// </summary>
public interface ITransientLinkProvider
{
	void ForEachTransientLink(string prefix, Action<string, object, PropertyInfo> action);
}
