<%@ WebHandler Language="C#" Class="Bralera.Web.WebAPI.GeneratorHandler" %>
