// Информация, относящаяся к этой сборке управляется через следующий 
// набор атрибутов. Изменение значений атрибутов для изменения информации
// связанной со сборкой.
[assembly: System.Reflection.AssemblyConfigurationAttribute("")]
[assembly: System.Reflection.AssemblyCompanyAttribute("Россия")]
[assembly: System.Reflection.AssemblyCopyrightAttribute("Copyright © Иван Петров 2007-2012г.")]
[assembly: System.Reflection.AssemblyDescriptionAttribute("Данное приложение предназначено\r\nдля введения информации в автоматизированную\r\nсистему централизованного учета органов центрального\r\nуправления (далее ЦУ).\r\nграждан Российской Федерации, подлежащих призыву на военную\r\nслужбу, руководителями органов, осуществляющих первичный воинский учет в соответствии с Положением о воинском учете, \r\nутвержденным постановлением Правительства Российской Федерации от 27 ноября 2006 г. № 719.\r\nВ данном проекте применяется свойство языка C# — атрибуты. Атрибуты — это декларативные теги, с помощью которых\r\nможно указать компилятору языка C# добавить в метаданные описание сущности, имеющей атрибут.")]
[assembly: System.Reflection.AssemblyTitleAttribute("БК")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("2.2.0.0")]
[assembly: System.Reflection.AssemblyInformationalVersionAttribute("2.3.0.0")]
[assembly: System.Reflection.AssemblyProductAttribute("Воинский учет")]
[assembly: System.Reflection.AssemblyTrademarkAttribute("http://www.project.example/")]
[assembly: System.Reflection.AssemblyVersionAttribute("2.1.0.0")]
