using System;
using System.IO;  //permits reading and writing streams
using System.Xml;

public class myPoint3D{
    //my 3D point
    public double x;
    public double y;
    public double z;

    public myPoint3D(double x, double y, double z){ //regular constructor
        this.x = x;
        this.y = y;
        this.z = z;
    }
    public myPoint3D(string myString){ //constructs myPoint3D from string
        string s = myString;
        // Splits on single spaces only; fewer than three parts throws IndexOutOfRangeException,
        // and any parts after the third are ignored.
        string [] parts = s.Split(' ');
        x = XmlConvert.ToDouble(parts[0]);
        y = XmlConvert.ToDouble(parts[1]);
        z = XmlConvert.ToDouble(parts[2]);
    }

    public static myPoint3D difference(myPoint3D first, myPoint3D second){
        return new myPoint3D(first.x - second.x, first.y - second.y, first.z - second.z);
    }

    public static myPoint3D sum(myPoint3D first, myPoint3D second){
        return new myPoint3D(first.x + second.x, first.y + second.y, first.z + second.z);
    }

    public override string ToString(){ // Returns the string representation of myPoint3D object
        // XmlConvert keeps the text culture-independent, so the string constructor can read this
        // output back.
        return XmlConvert.ToString(x) + " " + XmlConvert.ToString(y) + " " + XmlConvert.ToString(z);
    }
}
