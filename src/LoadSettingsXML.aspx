<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LoadSettingsXML.aspx.cs" Inherits="LoadSettingsXML" %>
