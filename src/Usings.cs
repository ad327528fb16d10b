global using System.Text.Json.Serialization;
global using System.Web;

global using Dalrazo.Mvc.Modelos;

global using Microsoft.AspNetCore.Authorization;
global using Microsoft.AspNetCore.Builder;
global using Microsoft.AspNetCore.Http;
global using Microsoft.AspNetCore.Http.Features;
global using Microsoft.AspNetCore.Mvc;
global using Microsoft.AspNetCore.Mvc.Filters;
global using Microsoft.AspNetCore.Mvc.ModelBinding;
global using Microsoft.AspNetCore.Routing;
global using Microsoft.AspNetCore.Routing.Template;
global using Microsoft.Extensions.DependencyInjection;
global using Microsoft.Extensions.Options;
