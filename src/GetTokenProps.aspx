<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GetTokenProps.aspx.cs" Inherits="GetTokenProps" %>
