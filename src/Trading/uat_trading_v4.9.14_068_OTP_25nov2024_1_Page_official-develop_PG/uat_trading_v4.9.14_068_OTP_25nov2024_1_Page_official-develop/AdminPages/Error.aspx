<%@ Page Language="C#" %>
<html><head><title>Error</title></head><body><h3>Sorry, your request could not be processed. Please try again.</h3></body></html>
