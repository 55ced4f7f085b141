<%@ WebHandler Language="C#" Class="Velvara.WebService._Admin" %>
