/*
 * Collects middleware registrations, each tagged with a position, and replays them onto an
 * IApplicationBuilder in position order. Each Incluye method wraps one Use call in a private
 * IConfiguracion subclass and hands it to IncluyeConfiguracion, which opens a slot by shifting
 * later entries up. Removals close the gap by shifting later entries down, so non-negative
 * positions added and removed only through these methods stay a run from 0 to Count-1. Changes
 * made after Configura has run do not reach the pipeline it already built.
 */
namespace Dalrazo.Mvc.Configuraciones;

public class OpcionesDeConfiguracionDeMiddlewares: Inyecciones.Configuraciones.IOpcionesDeConfiguracion, Inyecciones.Configuraciones.IOpcionesConfigurables<OpcionesDeConfiguracionDeMiddlewares.IConfiguracion>
{
    public interface IConfiguracion
    {
        /// <summary>
        /// Settable because the owning list renumbers entries in place when others are inserted or
        /// removed; lower values are registered earlier in the pipeline.
        /// </summary>
        int Posicion { get; set; }

        void Configura(IApplicationBuilder p_aplicacion);
    }

    private abstract class Configuracion: IConfiguracion
    {
        public int Posicion { get; set; }

        public Configuracion(int p_posicion)
        {
            Posicion= p_posicion;
        }

        public abstract void Configura(IApplicationBuilder p_aplicacion);
    }

    private class ConfiguracionAutenticacion: Configuracion
    {
        public ConfiguracionAutenticacion(int p_posicion): base(p_posicion)
        { }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseAuthentication();
        }
    }

    private class ConfiguracionAutorizacion: Configuracion
    {
        public ConfiguracionAutorizacion(int p_posicion): base(p_posicion)
        { }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseAuthorization();
        }
    }

    private class ConfiguracionCors: Configuracion
    {
        public ConfiguracionCors(int p_posicion): base(p_posicion)
        { }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseCors();
        }
    }

    /// <summary>
    /// Generic wrapper for UseMiddleware&lt;T&gt;. Quita&lt;T&gt; looks for this closed type, so
    /// only middleware added through Incluye&lt;T&gt; can be removed that way.
    /// </summary>
    private class Configuracion<T>: Configuracion
    {
        public Configuracion(int p_posicion): base(p_posicion)
        { }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseMiddleware<T>();
        }
    }

    private class ConfiguracionRouting: Configuracion
    {
        public ConfiguracionRouting(int p_posicion): base(p_posicion)
        { }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseRouting();
        }
    }

    private class ConfiguracionRedireccionHttps: Configuracion
    {
        public ConfiguracionRedireccionHttps(int p_posicion): base(p_posicion)
        { }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UseHttpsRedirection();
        }
    }

    private class ConfiguracionEndpoints: Configuracion
    {
        private readonly Action<IEndpointRouteBuilder> configure;

        public ConfiguracionEndpoints(int p_posicion, Action<IEndpointRouteBuilder> p_configure): base(p_posicion)
        {
            configure= p_configure;
        }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            // With no delegate, the endpoints default to attribute-routed controllers through
            // MapControllers.
            if(configure== null)
            {
                p_aplicacion.UseEndpoints(endpoints =>
                {
                    endpoints.MapControllers();
                });
            }
            else
            {
                p_aplicacion.UseEndpoints(configure);
            }
        }
    }

    private class ConfiguracionAMedida: Configuracion
    {
        private readonly Type tipo;
        private readonly object[] argumentos;

        public ConfiguracionAMedida(int p_posicion, Type p_tipo, params object[] p_argumentos): base(p_posicion)
        {
            tipo= p_tipo;
            argumentos= p_argumentos;
        }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            // UseMiddleware passes these arguments to the middleware constructor and fills the
            // remaining parameters from the service container.
            p_aplicacion.UseMiddleware(tipo, argumentos);
        }
    }

    private class ConfiguracionAMedidaLibre: Configuracion
    {
        private readonly Action<IApplicationBuilder> configuracion;

        public ConfiguracionAMedidaLibre(int p_posicion, Action<IApplicationBuilder> p_configuracion): base(p_posicion)
        {
            configuracion= p_configuracion;
        }

        public override void Configura(IApplicationBuilder p_aplicacion)
        {
            configuracion(p_aplicacion);
        }
    }

    /// <summary>
    /// Exposes the live list itself; entries added or removed through it skip the renumbering done
    /// by IncluyeConfiguracion and the removal methods.
    /// </summary>
    IList<IConfiguracion> Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.Configuraciones
    {
        get => configuraciones;
    }

    private IList<IConfiguracion> configuraciones= new List<IConfiguracion>();

    public void Incluye<T>(int p_posicion)
    {
        IncluyeConfiguracion(new Configuracion<T>(p_posicion));
    }

    public void Quita<T>()
    {
        this.QuitaConfiguraciones<Configuracion<T>>();
    }

    void Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.IncluyeConfiguracion(IConfiguracion p_configuracion)
    {
        IncluyeConfiguracion(p_configuracion);
    }

    void Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.QuitaConfiguraciones<T>()
    {
        this.QuitaConfiguraciones<T>();
    }

    void Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.QuitaConfiguraciones(Type p_tipo)
    {
        // Matches by assignability, so a base type or interface removes every entry deriving from
        // it; the ToList snapshot lets the list change inside the loop.
        foreach(var configuracion in configuraciones.Where(c => c.GetType().IsAssignableTo(p_tipo)).ToList())
        {
            foreach(var otroConfiguracion in configuraciones)
            {
                // Each matched entry pulls every later entry down one step before it is removed,
                // and because positions live on the objects, a match handled later is compared at
                // its already-lowered position. Example: entries at 0,1,2,3 with matches at 1 and
                // 3: removing 1 turns 2,3 into 1,2, then the match now at 2 is removed, leaving
                // 0,1.
                if(otroConfiguracion.Posicion> configuracion.Posicion)
                {
                    --otroConfiguracion.Posicion;
                }
            }

            configuraciones.Remove(configuracion);
        }
    }
    
    public void IncluyeConfiguracion(IConfiguracion configuracion)
    {
        // Only the upper end is capped: with three entries, a request for position 10 becomes 3. A
        // negative position is kept as given.
        configuracion.Posicion= Math.Min(configuracion.Posicion, configuraciones.Count);
        foreach(var otroConfiguracion in configuraciones)
        {
            // Opens the slot: with entries at 0,1,2, inserting at 1 moves the old 1 and 2 to 2 and
            // 3. The list order itself is untouched; only Posicion decides the run order.
            if(otroConfiguracion.Posicion>= configuracion.Posicion)
            {
                ++otroConfiguracion.Posicion;
            }
        }

        configuraciones.Add(configuracion);
    }

    public void QuitaConfiguraciones<T>()
    {
        // Uses an is test, so T may be a base type that matches its subclasses; renumbering works
        // as in the Type overload.
        foreach(var configuracion in configuraciones.Where(c => c is T).ToList())
        {
            foreach(var otroConfiguracion in configuraciones)
            {
                if(otroConfiguracion.Posicion> configuracion.Posicion)
                {
                    --otroConfiguracion.Posicion;
                }
            }

            configuraciones.Remove(configuracion);
        }
    }

    public void Quita(int p_posicion)
    {
        // Every entry at that position is removed first; higher entries then move down only one
        // step, even when several entries shared the position.
        foreach(var configuracion in configuraciones.Where(c => c.Posicion== p_posicion).ToList())
        {
            configuraciones.Remove(configuracion);
        }

        foreach(var configuracion in configuraciones)
        {
            if(configuracion.Posicion> p_posicion)
            {
                --configuracion.Posicion;
            }
        }
    }

    public void Incluye(int p_posicion, Type p_tipo, params object[] p_argumentos)
    {
        IncluyeConfiguracion(new ConfiguracionAMedida(p_posicion, p_tipo, p_argumentos));
    }

    public void Incluye(int p_posicion, Action<IApplicationBuilder> p_configuracion)
    {
        IncluyeConfiguracion(new ConfiguracionAMedidaLibre(p_posicion, p_configuracion));
    }

    internal void Configura(IApplicationBuilder p_aplicacion)
    {
        // OrderBy is stable, so entries with equal positions are registered in the order they were
        // appended.
        foreach(var configuracion in configuraciones.OrderBy(c => c.Posicion))
        {
            configuracion.Configura(p_aplicacion);
        }
    }

    /// <summary>
    /// ASP.NET Core expects UseAuthentication and UseAuthorization between UseRouting and
    /// UseEndpoints; these helpers do not check that the given positions keep that order.
    /// </summary>
    public void IncluyeAutenticacion(int posicion)
    {
        IncluyeConfiguracion(new ConfiguracionAutenticacion(posicion));
    }

    public void IncluyeAutorizacion(int posicion)
    {
        IncluyeConfiguracion(new ConfiguracionAutorizacion(posicion));
    }

    public void IncluyeCors(int posicion)
    {
        IncluyeConfiguracion(new ConfiguracionCors(posicion));
    }

    public void IncluyeRouting(int posicion)
    {
        IncluyeConfiguracion(new ConfiguracionRouting(posicion));
    }

    public void IncluyeRedireccionHttps(int posicion)
    {
        IncluyeConfiguracion(new ConfiguracionRedireccionHttps(posicion));
    }

    public void IncluyeEndpoints(int posicion, Action<IEndpointRouteBuilder> p_configuracion= null)
    {
        IncluyeConfiguracion(new ConfiguracionEndpoints(posicion, p_configuracion));
    }

    /// <summary>
    /// These three helpers go through Incluye&lt;T&gt;, so their matching Quita methods below find
    /// them through Quita&lt;T&gt; by the same closed wrapper type.
    /// </summary>
    public void IncluyeEstandarOAMedida(int posicion)
    {
        Incluye<Middlewares.MiddlewareEstandarOAMedida>(posicion);
    }

    public void IncluyeExcepciones(int posicion)
    {
        Incluye<Middlewares.MiddlewareDeExcepciones>(posicion);
    }

    public void IncluyeDecodingCompleto(int posicion)
    {
        Incluye<Middlewares.MiddlewareDeDecodingCompleto>(posicion);
    }

    /// <summary>
    /// Removes every entry of that wrapper type, not only the first, and renumbers the rest.
    /// </summary>
    public void QuitaAutenticacion()
    {
        this.QuitaConfiguraciones<ConfiguracionAutenticacion>();
    }

    public void QuitaAutorizacion()
    {
        this.QuitaConfiguraciones<ConfiguracionAutorizacion>();
    }

    public void QuitaCors()
    {
        this.QuitaConfiguraciones<ConfiguracionCors>();
    }

    public void QuitaRouting()
    {
        this.QuitaConfiguraciones<ConfiguracionRouting>();
    }

    public void QuitaRedireccionHttps()
    {
        this.QuitaConfiguraciones<ConfiguracionRedireccionHttps>();
    }

    public void QuitaEndpoints()
    {
        this.QuitaConfiguraciones<ConfiguracionEndpoints>();
    }

    public void QuitaEstandarOAMedida()
    {
        Quita<Middlewares.MiddlewareEstandarOAMedida>();
    }

    public void QuitaExcepciones()
    {
        Quita<Middlewares.MiddlewareDeExcepciones>();
    }

    public void QuitaDecodingCompleto()
    {
        Quita<Middlewares.MiddlewareDeDecodingCompleto>();
    }
}
