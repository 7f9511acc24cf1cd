<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TransferAccount.aspx.cs" Inherits="TransferAccount" %>
