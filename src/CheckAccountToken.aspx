<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CheckAccountToken.aspx.cs" Inherits="CheckAccountToken" %>
