/*
 * Adds to the static file middleware the static files embedded in "Dalrazo." assemblies, merging
 * them with the host's web root. Usa stores a Configuracion holding optional StaticFileOptions,
 * Quita clears it, and Configura runs it against the application builder, doing nothing when
 * nothing is stored. When run, the stored object loads the referenced "Dalrazo." assemblies and
 * finds the concrete classes implementing IStaticFileLib. From those classes' assemblies it reads
 * the resource names under a wwwroot folder. It then replaces the environment's
 * WebRootFileProvider with a composite of the old provider plus one embedded provider per root,
 * and only then adds the static file middleware.
 */
using System.Collections.Concurrent;
using System.Reflection;

using Dalrazo.Api.Modelos;
using Dalrazo.Inyecciones.Configuraciones;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace Dalrazo.Mvc.Configuraciones;
using IConf = OpcionesDeConfiguracionDeArchivosEstaticos.IConfiguracion;

public class OpcionesDeConfiguracionDeArchivosEstaticos: IOpcionesDeConfiguracion, IOpcionesConfigurablesUnicas<IConf> {
  public interface IConfiguracion {
    void Configura( IApplicationBuilder p_aplicacion );
  }

  private IConf configuracion;

  IConf IOpcionesConfigurablesUnicas<IConf>.Configuracion {
    get => configuracion;
    set => configuracion = value;
  }

  /// <summary>
  /// After this, Configura adds no middleware until Usa or the Configuracion property stores a new
  /// object.
  /// </summary>
  public void Quita() => configuracion = null;

  /// <summary>
  /// Each call replaces any previous configuration; a null argument later means UseStaticFiles is
  /// called without options.
  /// </summary>
  public void Usa( StaticFileOptions p_opciones = null ) {
    configuracion = new Configuracion( p_opciones );
  }

  internal void Configura( IApplicationBuilder p_aplicacion ) {
    configuracion?.Configura( p_aplicacion );
  }

	#region Clases internas...
	class Configuracion: IConf {
    private readonly StaticFileOptions opciones;

    public Configuracion( StaticFileOptions p_opciones ) {
      opciones = p_opciones;
    }

    public void Configura( IApplicationBuilder p_aplicacion ) {
      UseLibsStaticFiles( p_aplicacion );
    }

		#region Implementación...
    void UseLibsStaticFiles( IApplicationBuilder app ) {
      UseLibsStaticFiles<IStaticFileLib>( app );
    }

    /// <summary>
    /// The web root provider is replaced before UseStaticFiles, because the middleware reads the
    /// environment's WebRootFileProvider when the options give no FileProvider of their own.
    /// </summary>
    void UseLibsStaticFiles<T>( IApplicationBuilder app ) {
      var v_env = app.ApplicationServices.GetRequiredService<IWebHostEnvironment>();

      UsaFicherosEstaticosIncrustados<T>( v_env );

      if( opciones == null ) {
        app.UseStaticFiles();
      } else {
        app.UseStaticFiles( opciones );
      }
    }

    void UsaFicherosEstaticosIncrustados<T>( IWebHostEnvironment p_entorno, Boolean p_cargaEnsamblados = true ) {
			// Loads referenced "Dalrazo." assemblies first so their types appear in the AppDomain
			// scan below.
			if( p_cargaEnsamblados ) { AssembliesTools.LoadAllAssemblies(); }
			
			var v_tipos = GetAllTypesImplementingInterfaceT<T>( AppDomain.CurrentDomain.GetAssemblies().SelectMany( (s) => {
				// An assembly whose types can't all be loaded gives those that could.
				try { return s.GetTypes(); } catch( ReflectionTypeLoadException v_ex ) { return v_ex.Types.OfType<Type>(); }
			} ) );

			UsaFicherosEstaticosIncrustados( p_entorno, v_tipos.ToArray() );
    }

    void UsaFicherosEstaticosIncrustados( IWebHostEnvironment env, params Type[] assemblyTypes ) {
      // Several matching types in one assembly yield that assembly once.
      var v_ensamblados = assemblyTypes.Select( (t)=>t.Assembly ).Distinct();

			var v_lasRutas = v_ensamblados.SelectMany( (a)=> GetFilePathsFromAssembly( a ), (a,a2) => a2 ).Distinct();
      
			RegisterAssembliesStaticFilesFilePaths( env, v_lasRutas.Select( (a) => (a.a, a.rootSubPath) ) );
    }

    /// <summary>
    /// Keeps the concrete classes that implement T, without duplicates.
    /// </summary>
    IEnumerable<Type> GetAllTypesImplementingInterfaceT<T>( IEnumerable<Type> p_tipos ) {
      var v_tipoDestino = typeof( T );

      return p_tipos.Where( p_tipo=>{
        return
          v_tipoDestino.IsAssignableFrom( p_tipo ) &&
            p_tipo.GetInterfaces().Contains( v_tipoDestino ) &&
            !p_tipo.IsAbstract &&
            p_tipo.IsClass;
      } ).Distinct();
    }

    /// <summary>
    /// CompositeFileProvider returns the first provider holding a path, so files in the host's own
    /// web root win over embedded ones with the same path.
    /// </summary>
    void RegisterAssembliesStaticFilesFilePaths( IWebHostEnvironment env, IEnumerable<(Assembly a, String rootSubPath)> filePaths ) {
      var v_mezclador = new List<IFileProvider>();
      v_mezclador.Add( env.WebRootFileProvider );
      v_mezclador.AddRange( filePaths.Select( (t) => new ManifestEmbeddedFileProvider( t.a, t.rootSubPath ) ) );

      env.WebRootFileProvider = new CompositeFileProvider( v_mezclador );
    }

    /// <summary>
    /// Devuelve las rutas de los ficheros estáticos una vez se han buscado en los recursos incrustados del ensamblado.
    /// </summary>
    /// <param name="a">Ensamblado del que se quieren recuperar las rutas de los ficheros estáticos.</param>
    IEnumerable<(Assembly a, String rootSubPath)> GetFilePathsFromAssembly( Assembly a ) {
      // Only resource names containing ".wwwroot." count; hasArea is true when the part before the
      // last ".wwwroot." contains ".Areas.".
      var v_rutas =
        from rn in a.GetManifestResourceNames().Where( rnn=>rnn.Contains( ".wwwroot." ) )
        select new
        { rn, hasArea = rn[..(rn.LastIndexOf( ".wwwroot." ) + 1)].Contains( ".Areas." ) };

      var v_mapeo = v_rutas.Select( e=>new
      { e, root = e.rn.Substring( 0, e.rn.LastIndexOf( ".wwwroot." ) + ".wwwroot.".Length ) } );

      // For example "Lib.Areas.Admin.wwwroot.css.site.css" gives root "Lib.Areas.Admin.wwwroot.",
      // then ".Areas.Admin.wwwroot.", then "/Areas/Admin/wwwroot/", and trimming the first and
      // last characters gives "Areas/Admin/wwwroot". Names outside an area give "wwwroot".
      // Distinct leaves one pair per root.
      return v_mapeo.Select( k=>new
      { k, rootSubPath = !k.e.hasArea ? "" : k.root.Substring( k.root.IndexOf( ".Areas." ) ).Replace( '.', '/' ) } ).Select( c=>(a, c.k.e.hasArea ? c.rootSubPath[1..^1] : "wwwroot") ).Distinct();
    }
		internal static class AssembliesTools {
			/// <summary>
			/// With includeFramework false, only names starting with "Dalrazo." are recorded or
			/// followed.
			/// </summary>
			public static void LoadAllAssemblies(Boolean includeFramework = false) {
				var v_cargados = new ConcurrentDictionary<string, bool>();

				// Records the matching assemblies already loaded, so the walk below does not load
				// them again.
				foreach(var v_a in AppDomain.CurrentDomain.GetAssemblies().Where( a => (includeFramework || IsOwnAssembly( a.FullName )) && !v_cargados.ContainsKey( a.FullName ) )) {
					v_cargados.TryAdd(v_a.FullName, true);
				}
				
				foreach (var v_a in AppDomain.CurrentDomain.GetAssemblies().Where( a => IsOwnAssembly( a.FullName )) ) {
					FindLoadedReferences(v_a);
				}

				void FindLoadedReferences(Assembly assembly) {
					// Walks references depth first, loading each unseen matching reference and
					// then its own references.
					foreach (var v_a in assembly.GetReferencedAssemblies().Where(a=>(includeFramework || IsOwnAssembly(a.FullName)) &&  !v_cargados.ContainsKey(a.FullName))) {
						FindLoadedReferences(Assembly.Load(v_a));
						v_cargados.TryAdd(v_a.FullName, true);
					}
				}
			}

			internal static bool IsOwnAssembly(string assemblyName) {
				return assemblyName.StartsWith("Dalrazo.");
			}
    }
		#endregion
  }
	#endregion
}
