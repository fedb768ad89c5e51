<%@ WebHandler Language="C#" Class="Bralera.Web.WebAPI.MallApi.SellTaoCanHandler" %>
