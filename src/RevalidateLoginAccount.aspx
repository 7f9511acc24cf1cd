<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RevalidateLoginAccount.aspx.cs" Inherits="RevalidateLoginAccount" %>
