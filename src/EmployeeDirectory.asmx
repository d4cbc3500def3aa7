<%@ WebService Language="C#" CodeBehind="EmployeeDirectory.asmx.cs" Class="EmployeeDirectory.EmployeeDirectoryService" %>
