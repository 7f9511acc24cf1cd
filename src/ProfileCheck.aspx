<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProfileCheck.aspx.cs" Inherits="ProfileCheck" %>
