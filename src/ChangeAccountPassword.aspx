<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ChangeAccountPassword.aspx.cs" Inherits="ChangeAccountPassword" %>
