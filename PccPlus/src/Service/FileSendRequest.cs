/*
 * Answers a file request by reading the whole file named at construction as text and sending its
 * contents back over the connection. Any failure is rethrown as a PccPlusPrintServiceException
 * with code -8 that keeps only the original message. This includes a null file name left by the
 * one-argument constructor.
 */
using System;
using System.IO;

namespace PccPlus.Service
{
    public class FileSendRequest : ServiceRequest
    {
        private String m_fileName;

        public FileSendRequest(PccPlus.Core.PccPlusInstallation anInstallation)
            : base(anInstallation)
        {
        }

        public FileSendRequest(PccPlus.Core.PccPlusInstallation anInstallation, string fileName)
            : base(anInstallation)
        {
            m_fileName = fileName;
        }

        public override int Process(PccPlusConnection aConnection)
        {
            try
            {
                string response = GenerateResponseString(m_fileName);
                aConnection.SendResponse(response);
                return 0;
            }
            catch (Exception e)
            {
                throw new PccPlusPrintServiceException(e.Message, -8);
            }
        }

        private string GenerateResponseString(String aFilePath)
        {
            // File.OpenText reads the file as UTF-8 text.
            StreamReader fileReader = File.OpenText(aFilePath);
            string result = fileReader.ReadToEnd();
            fileReader.Close();

            return result;
        }
    }
}
