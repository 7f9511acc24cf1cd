<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GetAccountProfile.aspx.cs" Inherits="GetAccountProfile" %>
