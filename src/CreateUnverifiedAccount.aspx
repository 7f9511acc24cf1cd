<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreateUnverifiedAccount.aspx.cs" Inherits="CreateUnverifiedAccount" %>
