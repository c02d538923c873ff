namespace EoS.Chemistry
{
    /// <summary>
    /// Every element of the periodic table as a Formula property named by its symbol, which is
    /// the name FormulaEncoding writes and looks up. Weights are the IUPAC abridged standard
    /// atomic weights, taking the conventional value where IUPAC gives an interval (so Mg 24.305,
    /// Si 28.085, O 15.999). An element with no standard atomic weight (Tc, Pm, Po to Ac, and Np
    /// onwards) gets the mass number usually given for it in brackets, such as 98 for Tc.
    /// </summary>
    public static class ElementModule
    {
        public static Formula H { get; } = new Element("H", 1.008);
        public static Formula He { get; } = new Element("He", 4.0026);
        public static Formula Li { get; } = new Element("Li", 6.94);
        public static Formula Be { get; } = new Element("Be", 9.0122);
        public static Formula B { get; } = new Element("B", 10.81);
        public static Formula C { get; } = new Element("C", 12.011);
        public static Formula N { get; } = new Element("N", 14.007);
        public static Formula O { get; } = new Element("O", 15.999);
        public static Formula F { get; } = new Element("F", 18.998);
        public static Formula Ne { get; } = new Element("Ne", 20.180);
        public static Formula Na { get; } = new Element("Na", 22.990);
        public static Formula Mg { get; } = new Element("Mg", 24.305);
        public static Formula Al { get; } = new Element("Al", 26.982);
        public static Formula Si { get; } = new Element("Si", 28.085);
        public static Formula P { get; } = new Element("P", 30.974);
        public static Formula S { get; } = new Element("S", 32.06);
        public static Formula Cl { get; } = new Element("Cl", 35.45);
        public static Formula Ar { get; } = new Element("Ar", 39.95);
        public static Formula K { get; } = new Element("K", 39.098);
        public static Formula Ca { get; } = new Element("Ca", 40.078);
        public static Formula Sc { get; } = new Element("Sc", 44.956);
        public static Formula Ti { get; } = new Element("Ti", 47.867);
        public static Formula V { get; } = new Element("V", 50.942);
        public static Formula Cr { get; } = new Element("Cr", 51.996);
        public static Formula Mn { get; } = new Element("Mn", 54.938);
        public static Formula Fe { get; } = new Element("Fe", 55.845);
        public static Formula Co { get; } = new Element("Co", 58.933);
        public static Formula Ni { get; } = new Element("Ni", 58.693);
        public static Formula Cu { get; } = new Element("Cu", 63.546);
        public static Formula Zn { get; } = new Element("Zn", 65.38);
        public static Formula Ga { get; } = new Element("Ga", 69.723);
        public static Formula Ge { get; } = new Element("Ge", 72.630);
        public static Formula As { get; } = new Element("As", 74.922);
        public static Formula Se { get; } = new Element("Se", 78.971);
        public static Formula Br { get; } = new Element("Br", 79.904);
        public static Formula Kr { get; } = new Element("Kr", 83.798);
        public static Formula Rb { get; } = new Element("Rb", 85.468);
        public static Formula Sr { get; } = new Element("Sr", 87.62);
        public static Formula Y { get; } = new Element("Y", 88.906);
        public static Formula Zr { get; } = new Element("Zr", 91.222);
        public static Formula Nb { get; } = new Element("Nb", 92.906);
        public static Formula Mo { get; } = new Element("Mo", 95.95);
        public static Formula Tc { get; } = new Element("Tc", 98.0);
        public static Formula Ru { get; } = new Element("Ru", 101.07);
        public static Formula Rh { get; } = new Element("Rh", 102.91);
        public static Formula Pd { get; } = new Element("Pd", 106.42);
        public static Formula Ag { get; } = new Element("Ag", 107.87);
        public static Formula Cd { get; } = new Element("Cd", 112.41);
        public static Formula In { get; } = new Element("In", 114.82);
        public static Formula Sn { get; } = new Element("Sn", 118.71);
        public static Formula Sb { get; } = new Element("Sb", 121.76);
        public static Formula Te { get; } = new Element("Te", 127.60);
        public static Formula I { get; } = new Element("I", 126.90);
        public static Formula Xe { get; } = new Element("Xe", 131.29);
        public static Formula Cs { get; } = new Element("Cs", 132.91);
        public static Formula Ba { get; } = new Element("Ba", 137.33);
        public static Formula La { get; } = new Element("La", 138.91);
        public static Formula Ce { get; } = new Element("Ce", 140.12);
        public static Formula Pr { get; } = new Element("Pr", 140.91);
        public static Formula Nd { get; } = new Element("Nd", 144.24);
        public static Formula Pm { get; } = new Element("Pm", 145.0);
        public static Formula Sm { get; } = new Element("Sm", 150.36);
        public static Formula Eu { get; } = new Element("Eu", 151.96);
        public static Formula Gd { get; } = new Element("Gd", 157.25);
        public static Formula Tb { get; } = new Element("Tb", 158.93);
        public static Formula Dy { get; } = new Element("Dy", 162.50);
        public static Formula Ho { get; } = new Element("Ho", 164.93);
        public static Formula Er { get; } = new Element("Er", 167.26);
        public static Formula Tm { get; } = new Element("Tm", 168.93);
        public static Formula Yb { get; } = new Element("Yb", 173.05);
        public static Formula Lu { get; } = new Element("Lu", 174.97);
        public static Formula Hf { get; } = new Element("Hf", 178.49);
        public static Formula Ta { get; } = new Element("Ta", 180.95);
        public static Formula W { get; } = new Element("W", 183.84);
        public static Formula Re { get; } = new Element("Re", 186.21);
        public static Formula Os { get; } = new Element("Os", 190.23);
        public static Formula Ir { get; } = new Element("Ir", 192.22);
        public static Formula Pt { get; } = new Element("Pt", 195.08);
        public static Formula Au { get; } = new Element("Au", 196.97);
        public static Formula Hg { get; } = new Element("Hg", 200.59);
        public static Formula Tl { get; } = new Element("Tl", 204.38);
        public static Formula Pb { get; } = new Element("Pb", 207.2);
        public static Formula Bi { get; } = new Element("Bi", 208.98);
        public static Formula Po { get; } = new Element("Po", 209.0);
        public static Formula At { get; } = new Element("At", 210.0);
        public static Formula Rn { get; } = new Element("Rn", 222.0);
        public static Formula Fr { get; } = new Element("Fr", 223.0);
        public static Formula Ra { get; } = new Element("Ra", 226.0);
        public static Formula Ac { get; } = new Element("Ac", 227.0);
        public static Formula Th { get; } = new Element("Th", 232.04);
        public static Formula Pa { get; } = new Element("Pa", 231.04);
        public static Formula U { get; } = new Element("U", 238.03);
        public static Formula Np { get; } = new Element("Np", 237.0);
        public static Formula Pu { get; } = new Element("Pu", 244.0);
        public static Formula Am { get; } = new Element("Am", 243.0);
        public static Formula Cm { get; } = new Element("Cm", 247.0);
        public static Formula Bk { get; } = new Element("Bk", 247.0);
        public static Formula Cf { get; } = new Element("Cf", 251.0);
        public static Formula Es { get; } = new Element("Es", 252.0);
        public static Formula Fm { get; } = new Element("Fm", 257.0);
        public static Formula Md { get; } = new Element("Md", 258.0);
        public static Formula No { get; } = new Element("No", 259.0);
        public static Formula Lr { get; } = new Element("Lr", 266.0);
        public static Formula Rf { get; } = new Element("Rf", 267.0);
        public static Formula Db { get; } = new Element("Db", 268.0);
        public static Formula Sg { get; } = new Element("Sg", 269.0);
        public static Formula Bh { get; } = new Element("Bh", 270.0);
        public static Formula Hs { get; } = new Element("Hs", 269.0);
        public static Formula Mt { get; } = new Element("Mt", 278.0);
        public static Formula Ds { get; } = new Element("Ds", 281.0);
        public static Formula Rg { get; } = new Element("Rg", 282.0);
        public static Formula Cn { get; } = new Element("Cn", 285.0);
        public static Formula Nh { get; } = new Element("Nh", 286.0);
        public static Formula Fl { get; } = new Element("Fl", 289.0);
        public static Formula Mc { get; } = new Element("Mc", 290.0);
        public static Formula Lv { get; } = new Element("Lv", 293.0);
        public static Formula Ts { get; } = new Element("Ts", 294.0);
        public static Formula Og { get; } = new Element("Og", 294.0);
    }
}
