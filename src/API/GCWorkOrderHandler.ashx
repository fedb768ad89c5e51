<%@ WebHandler Language="C#" Class="Bralera.Web.WebAPI.API.GCWorkOrderHandler" %>
