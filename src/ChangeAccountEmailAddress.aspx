<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ChangeAccountEmailAddress.aspx.cs" Inherits="ChangeAccountEmailAddress" %>
