<%@ WebHandler Language="C#" Class="Bralera.Web.WebAPI.VueAPI.VueHandler" %>
