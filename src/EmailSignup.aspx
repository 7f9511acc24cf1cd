<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EmailSignup.aspx.cs" Inherits="EmailSignup" %>
