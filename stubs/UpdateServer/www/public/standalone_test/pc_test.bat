@echo off
start "" "%~dp0gunsrush.exe" %*
