namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Holds the options that the Configura* extensions apply to the application pipeline.
/// </summary>
public class ProveedorDeOpcionesDeConfiguracion: ProveedorDeOpciones<IOpcionesDeConfiguracion>
{
}
