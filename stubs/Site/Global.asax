<%-- Stand-in DNN site (the host's part, not rebuilt): its application class is in stubs/DotNetNuke/Site.cs. --%>
<%@ Application Language="C#" Inherits="DotNetNuke.Web.SiteApplication" %>
