<%@ Page Language="C#" AutoEventWireup="true" Inherits="Velvara.WebService._Default" %>
