using System;
using System.ObjectModel.DataProcessing;
using БК;
using System.Xml.Serialization;
using System.Windows;
using Базы.Триады;
using СтатусСохранения = System.ObjectModel.DataProcessing.SaveStatus;
using Dt = System.DateTime;
using Nt = System.Nullable<System.DateTime>;
using System.Xml.Schema;
using System.Xml.XPath;
using System.ObjectModel;
using System.Security;
using System.Security.Policy;
using Models;
using System.Xml.Xsl;

namespace БК
{
}
