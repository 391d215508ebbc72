/*
 * Contract for the main window's page steps: second page, dealer and production install, CheckLP,
 * shortcut creation, DoneDealer and DoneProizv.
 */
using RenneRo.Install;
using System;
using System.Windows;
using RenneRo.Lang;

namespace RenneRo.Pages
{
    internal interface IPages
    {
        void SecondPage();
        void InstallDealer();

        void InstallProizv(Object sender);
        void CheckLP();
        void CreateShortCuts(bool proizv);

        void DoneDealer();
        void DoneProizv();
    }



}
