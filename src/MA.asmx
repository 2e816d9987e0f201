<%@ WebService Language="C#" Class="IdServer.MA" %>
