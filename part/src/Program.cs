using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.IO;

/// <summary>
/// Proccess all xml files in the location of the executable, or the name of file input
/// If the positions are repeated it will change the first element with the value entered and continue proccessing the other elements depending on the difference of the value from the current to the next.
/// </summary>

class Program
{
    static void Main(string[] args)
    {
        bool Invert = false;

        //default parameters.
        string filenamepassed = "";
        string newpos = "";
        string posElement = "";
        string posParentElement = "";
        List<string> files = new List<string>();

        // With no arguments only the usage text is shown and nothing is processed.
        if (args.Length == 0)
        {
            Console.WriteLine("Please input any arguments:\n");

            Console.WriteLine("-filename <name of xml file to proccess> \t (optional) If you don't input any it will proccess every xml file it founds.\n");
            Console.WriteLine("-newPos <new position to start> \t Put the position inside of \"\". Example: \"800 400 300\"\n");
            Console.WriteLine("-posElement <The position element name at xml file>\n");
            Console.WriteLine("-posParentElement <the parent element name of the position element> \t (optional) Use to avoid problems where there are multiple elements with the same name of the position but with different meanings\n");
            Console.WriteLine("k7rx");
            Console.ReadLine();
        }
        else
        {
            try //proccess the arguments
            {
                for (int argnumber = 0; argnumber < args.Length; argnumber++)
                {
                    // Looking ahead to args[argnumber + 1] throws IndexOutOfRangeException when an
                    // option is the last argument; the catch below reports it as a parameter error
                    // and ends the program.
                    if (args[argnumber] == "-filename" && !args[argnumber + 1].StartsWith("-"))
                        filenamepassed = args[argnumber + 1];

                    if (args[argnumber] == "-newPos" && !args[argnumber + 1].StartsWith("-"))
                        newpos = args[argnumber + 1];

                    if (args[argnumber] == "-posElement" && !args[argnumber + 1].StartsWith("-"))
                        posElement = args[argnumber + 1];

                    if (args[argnumber] == "-posParentElement" && !args[argnumber + 1].StartsWith("-"))
                        posParentElement = args[argnumber + 1];

                    if (args[argnumber] == "-invert")
                        Invert = true; //reverse the order of the positions.
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in parameters:");
                Console.WriteLine(ex.ToString());
                Console.ReadLine();
                return;
            }

            // -newPos is only required without -invert; inverting ignores it.
            if (newpos == "" && !Invert) //inform lack of one parameter
            {
                Console.WriteLine("Missing -newPos parameter");
                Console.ReadLine();
            }
            else if (posElement == "") //inform lack of one parameter
            {
                Console.WriteLine("Missing -posElement parameter");
                Console.ReadLine();
            }
            else
            {
                if (filenamepassed == "") //selects all xml files in current path.
                {
                    // Without -filename the tool looks in the executable's folder, not the working
                    // directory; the extension test is case-insensitive through ToUpper.
                    foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
                    {
                        if (file.ToUpper().EndsWith(".XML"))
                        {
                            files.Add(file);
                        }
                    }
                }
                else //select the single file passed in args.
                {
                    files.Add(filenamepassed);
                }

                int filesChanged = 0; //count of files proccessed
                foreach (string file in files)
                {
                    try
                    { //backup file if it haven't one.
                        // Overwrite is false, so an existing .bak is kept and still holds the
                        // first content seen; only that failure is swallowed, any other stops the
                        // program before the file is rewritten.
                        File.Copy(file, file + ".bak", false);
                    }
                    catch when (File.Exists(file + ".bak")) { }


                    // XmlResolver is null, so a DTD is parsed but no external resource is fetched;
                    // IgnoreWhitespace drops formatting whitespace, so the saved file is laid out
                    // again by Save.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true };
                    XDocument doc;
                    using (XmlReader reader = XmlReader.Create(file, readerSettings))
                    {
                        doc = XDocument.Load(reader);
                    }

                    if (!Invert) //default behaviour
                    {
                        // lastpos stays null until the first matching element is met, which marks
                        // that element as the start.
                        myPoint3D lastpos = null; //previous read position
                        myPoint3D actpos = new myPoint3D(newpos); //new position, from arguments.

                        foreach (XElement element in doc.Root.Descendants()) //search all elements 
                        {
                            if (element.Name == posElement) //if it is the position element
                            {
                                // With a parent filter set, only position elements directly under
                                // an element of that name are changed.
                                if (posParentElement != "" && element.Parent.Name != posParentElement) //exclude if is not on the parent element.
                                {
                                    continue;
                                }
                                var pos = new myPoint3D(element.Value); //converts value to a position object.

                                if (lastpos != null) //if >= second element into the file.
                                {
                                    // Each new value is the previous output plus the original step
                                    // between neighbours, so relative spacing is kept. Example:
                                    // start "800 400 300", originals "10 0 0" then "15 0 0" give
                                    // "800 400 300" then "805 400 300".
                                    actpos = myPoint3D.sum(actpos, myPoint3D.difference(pos, lastpos));//gets only the difference.

                                    element.Value = actpos.ToString(); //sets the value
                                    lastpos = pos; //sets the last position readed
                                }
                                else //if first  element into the file.
                                {
                                    // The first match takes the start position exactly; only its
                                    // original value is kept as the base for the next difference.
                                    lastpos = pos; //sets the last position readed
                                    element.Value = actpos.ToString(); //sets the value
                                }
                            }
                        }

                    }
                    else
                    {
                        List<string> values = new List<string>();

                        foreach (XElement element in doc.Root.Descendants()) //search all elements 
                        {
                            if (element.Name == posElement) //if it is the position element
                            {
                                if (posParentElement != "" && element.Parent.Name != posParentElement) //exclude if is not on the parent element.
                                {
                                    continue;
                                }
                                values.Add(element.Value);
                            }
                        }

                        int count = 0;
                        foreach (XElement element in doc.Root.Descendants()) //search all elements 
                        {
                            if (element.Name == posElement) //if it is the position element
                            {
                                if (posParentElement != "" && element.Parent.Name != posParentElement) //exclude if is not on the parent element.
                                {
                                    continue;
                                }
                                // Writes the collected values back in reverse order; the second
                                // pass must select exactly the same elements as the first, so both
                                // filters have to stay identical.
                                element.Value = values.ElementAt(values.Count-1-count); //sets the value
                                count++;
                            }
                        }


                    }

                    // Counts every file in the list, including files with no matching element,
                    // since each one is saved anyway.
                    filesChanged++;
                    // Save overwrites the source file in place; the .bak copy above is the only
                    // earlier content kept.
                    doc.Save(file);

                }

                Console.WriteLine("Files proccessed: " + filesChanged);
                Console.WriteLine("\nEnd.");

            }
        }
    }
}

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
        // Splits on single spaces only; fewer than three parts throws IndexOutOfRangeException,
        // and any parts after the third are ignored.
        string [] parts = myString.Split(' ');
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
