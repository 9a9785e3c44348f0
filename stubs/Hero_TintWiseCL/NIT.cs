// Stand-in for TintWise's companion libraries NIT_DBDrv (database driver), NIT_PrjLogin (login) and
// NIT_Licence (the older registration): plain holders of the members the starter reads. The old
// registration stand-in never reports a registered copy and decodes nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NIT_DBDrv
{
    public class Class_Unit
    {
        public int ID;
        public string Code = "";
        public string Description = "";
        public double Factor = 1;
        public double Conversion = 1;
        public float Fraction = 1f;
        public string Fraction_Symbol = "";
        public bool ShowFractional;
        public bool ByWeight;
        public int Decimals;
    }

    public class Class_Units : List<Class_Unit>
    {
        public Class_Unit FindUnit(int pID) { return this.FirstOrDefault(u => u.ID == pID); }
    }

    public class Class_Component
    {
        public string Code = "";
        public string Description = "";
    }

    public class NIT_Db
    {
        public List<Class_Component> cComponents = new List<Class_Component>();
    }

    public class NIT_CustomDB
    {
        public Class_Units cUnits = new Class_Units();
    }
}

namespace NIT_PrjLogin
{
    public class Class_Level
    {
        public int ID;
        public string LevelName = "";
        public bool[] cLevelEnable = new bool[64];
    }

    public class Class_Operator
    {
        public Class_Level cLevel;
        public string OperatorName = "";
    }

    public class Class_DrvLanguage
    {
        public short CurrentLanguage;
    }

    public class NIT_Login
    {
        public Class_DrvLanguage cDrvLanguage = new Class_DrvLanguage();
        /// <summary>
        /// A fresh login has level ID 0 with all 64 flags off, and an operator whose cLevel is
        /// null.
        /// </summary>
        public Class_Level CurrentLevel = new Class_Level();
        public Class_Operator CurrentOperator = new Class_Operator();
        public bool IsLogoutLevel;
    }
}

namespace NIT_Licence
{
    public class NIT_ModLicence
    {
        private string _Activation;

        /// <summary>
        /// The stub only stores the key; nothing here reads it back.
        /// </summary>
        public void Attiva(ref string pActivation) { _Activation = pActivation; }

        /// <summary>The stand-in knows no older registration.</summary>
        public bool Registrato(string pProduct, string pVersion) { return false; }

        public string DeCriptaStringa(string pValue)
        {
            throw new NotSupportedException("The older registration is not decoded by the stand-in");
        }
    }
}
