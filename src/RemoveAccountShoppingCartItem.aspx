<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RemoveAccountShoppingCartItem.aspx.cs" Inherits="RemoveAccountShoppingCartItem" %>
