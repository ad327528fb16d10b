namespace Dalrazo.Api.Modelos;

/// <summary>
/// Marker: a concrete class that implements it makes the embedded wwwroot of its assembly served.
/// </summary>
public interface IStaticFileLib
{
}
