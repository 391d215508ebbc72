/*
 * Stores one log entry as author, description and date strings; the parameterless constructor sets
 * all three to empty strings instead of null.
 */
namespace RenneRo
{
    public class Log
    {     //автор,описание, дата         
        public string who;
        public string text;
        public string dateLog;
        public Log()
        {
            who="";
            text = "";
            dateLog = "";
        }
        public Log(string who,string text,string dateLog)
        {
            this.who = who;
            this.text = text;
            this.dateLog = dateLog;
        }
    }
}
