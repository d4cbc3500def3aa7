<%@ Application Language="C#" Inherits="EmployeeDirectory.Global" %>
