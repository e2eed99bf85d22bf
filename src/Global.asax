<%@ Application Codebehind="Global.asax.cs" Inherits="TabletDirector.MvcApplication" Language="C#" %>
