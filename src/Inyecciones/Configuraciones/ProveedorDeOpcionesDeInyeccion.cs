namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Holds the options that the Configura* extensions apply to the services.
/// </summary>
public class ProveedorDeOpcionesDeInyeccion: ProveedorDeOpciones<IOpcionesDeInyeccion>
{
}
