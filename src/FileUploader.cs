/*
 * Uploads a text log to a fixed HTTP endpoint as a multipart file named game.log, keeping only its
 * last 100,000 bytes. sendlog turns away empty text with a message and awaits UploadFile, which
 * rotates the log through World, encodes the text as UTF-8, trims it with lastmb and posts it,
 * reporting the outcome through World.Warn.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.IO;
using TMPro;
using System;
using UnityEngine.UI;
using UnityEngine.InputSystem.Controls;
using UnityEngine.PlayerLoop;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;

public class FileUploader
{
    public async Task sendlog(string data)
    {
        // Null data throws here, outside UploadFile's try, so only empty text gets the message.
        if (data.Length==0)
        {
            World.Bigmsg("No log found");
            return;
        }
        string url= "http://auth.gamelogs.example/api/FileUpload/upload";

        await UploadFile(url,data);
    }
    byte[] lastmb(byte[] xin)
    {
        int sz = 100000;
        // Inputs of fewer than 100,000 bytes come back as the same array, not a copy.
        if (xin.Length < sz) return xin;
        // Longer input keeps its tail: 250,000 bytes are copied from offset 150,000 into this new
        // array.
        byte[] a = new byte[sz];
        Array.Copy(xin, xin.Length - a.Length, a, 0, a.Length);
        return a;
    }
    async Task UploadFile(string url,string data)
    {
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.CheckCertificateRevocationList = false;
            handler.ClientCertificateOptions = ClientCertificateOption.Automatic; 
            
            using (HttpClient client = new HttpClient(handler))
            {

                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    World.Log_rotate();
                    byte[] fileBytes = System.Text.Encoding.UTF8.GetBytes(data);
                    fileBytes = lastmb(fileBytes);

                    // 将字节数组转换为HttpContent
                    formData.Add(new ByteArrayContent(fileBytes), "file", "game.log");
                    // Only a 2xx status counts as success below.
                    HttpResponseMessage response = await client.PostAsync(url, formData);

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("File uploaded successfully!");
                        World.Warn("Logfile sent, thanks");
                    }
                    else
                    {
                        World.Warn("Failed to upload the file. Status code: " + response.StatusCode);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Exceptions from the post become a warning instead of reaching sendlog's caller.
            World.Warn("An error occurred: " + e.Message);
        }
    }
}
