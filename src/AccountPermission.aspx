<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AccountPermission.aspx.cs" Inherits="AccountPermission" %>
