<%@ WebHandler Language="C#" Class="Bralera.Web.WebAPI.API.WorkerHandler" %>
