<%@ Application Language="C#" Inherits="DotNetNuke.Web.SiteApplication" %>
