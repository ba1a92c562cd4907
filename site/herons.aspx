<%@ Page Language="C#" %>
<html><head><title>Herons</title><base target="_self"></head>
<body><p>The grey heron waits in the shallow water at <%= DateTime.Now.Year > 2000 ? "dawn" : "dusk" %>.</p>
<p>Herons eat fish and frogs; a cat once chased a heron.</p></body></html>
