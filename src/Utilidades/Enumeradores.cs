namespace Dalrazo.Utilidades;

public static class Enumeradores
{
    /// <summary>
    /// Returns the value of T that p_nombre names.
    /// </summary>
    public static T MapeaEnum<T>(string p_nombre) where T: struct, Enum
    {
        return Enum.Parse<T>(p_nombre);
    }
}
