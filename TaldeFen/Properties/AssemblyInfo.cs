// Logger expects log4net to be configured from App.config by this attribute.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
