<%@ Application Codebehind="Global.asax.cs" Inherits="SharePint.MvcApplication" Language="C#" %>
