/*
 * A TextWriter that copies each character to every added writer; the base class routes its other
 * Write overloads through Write(char).
 */
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace SOLDERIA
{
    public class MultiTextWriter : TextWriter
    {
      private List<TextWriter> _writers = new List<TextWriter>();

      public override Encoding Encoding {
          get { return this.encoding; }
      }

      public void AddWriter(TextWriter writer)
      {
         _writers.Add(writer);
      }

      private Encoding encoding;

      public override void Write(char ch)
      {
          foreach (var writer in _writers)
          {
              try
              {
                  // A writer that is closed or failing is skipped, so the others still receive the
                  // character.
                  writer.Write(ch);
              }catch (System.ObjectDisposedException){}
                  //Ignore, because log file has been truncated
              catch(System.IO.IOException){}
          }
      }
    }
}
