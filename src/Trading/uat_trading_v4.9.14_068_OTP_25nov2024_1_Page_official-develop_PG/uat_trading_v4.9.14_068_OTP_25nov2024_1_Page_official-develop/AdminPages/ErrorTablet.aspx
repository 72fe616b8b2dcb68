<%@ Page Language="C#" %>
<html><head><title>Error</title><meta name="viewport" content="width=device-width" /></head><body><h3>Sorry, your request could not be processed. Please try again.</h3></body></html>
